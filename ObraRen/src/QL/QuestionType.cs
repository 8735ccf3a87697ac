/*
 * Lists the value types a question can have; None comes first and so is the default value, and
 * every member is marked for data-contract serialization by name.
 */
namespace ObraRen.QL
{
	using System;
    using System.Runtime.Serialization;
	using QExp;
	using Evvidor.Onion;

    [Serializable]
    [DataContract]
    public enum QuestionType
    {
        #region Generated Enum Values
         	[EnumMember]
         	None 
			,
         	[EnumMember]
         	Boolean 
			,
         	[EnumMember]
         	String 
			,
         	[EnumMember]
         	Integer 
			,
         	[EnumMember]
         	Date 
			,
         	[EnumMember]
         	Decimal 
			,
         	[EnumMember]
         	Money 
			
        #endregion Generated Enum values
    }
}
