/*
 * Token is a model element that holds one string Value, writes it as an indented essential-text
 * block and compares it with another token for differences.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.Serialization;
using YamlDotNet.RepresentationModel;

namespace Evvidor.Onion.Parsing
{

    /// <summary>
    /// Symbol which is a unit for parsing.
    /// </summary>
    [Serializable]
    [DataContract]
    [DebuggerDisplay("Token: {Value}")]
    public class Token : ModelElement
    {

        /// <summary>
        /// The auto-property starts as Guid.Empty, so the base constructor gives each new token a
        /// fresh Guid; order 1 puts it first in the binary contract.
        /// </summary>
        [DataMember(Order = 1)]
        [YamlIgnore]
        public override System.Guid Id { get; set; }

        #region Values

        /// <summary>
        /// Syntax element.
        /// </summary>
        [DataMember(Order = 2)]
        public string Value { get; set; }

        #endregion

        #region ModelElement

        public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
        {
            return EssentialSerializeElement(sb, indentLevel);
        }

        public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
        {
            if (sb == null)
            {
                throw new ArgumentNullException("sb");
            }
            // Uses one tab per indent level: with indentLevel 2 the header and braces start with
            // two tabs, and the Value line gets one more.
            string tabs = new string('\t', indentLevel);
            sb.AppendFormat("{0}{1} {2}\n", tabs, "Token", SerializationUtil.GetUniqueSerialId(this));
            sb.AppendFormat("{0}{1}\n", tabs, @"{");
            // A null or empty Value writes only the header and braces.
            if (!string.IsNullOrEmpty(Value))
            {
                sb.AppendFormat("{0}\tValue = \"{1}\"\n", tabs, Value);
            }
            sb.AppendFormat("{0}{1}\n", tabs, @"}");
            return sb;
        }
        #endregion //ModelElement

        #region DIFF
        public override bool Diff(IModelElement element, Evvidor.Onion.Validation.IErrorReporter errorReporter)
        {
            Token other = element as Token;
            // A null element, or one of another type, counts as a mismatch and is reported.
            if (other == null)
            {
                 DiffUtil.ReportRightNull(this, errorReporter);
                return false;
            }
            return DiffUtil.Diff(this, "Value", Value, other.Value, errorReporter);
        }
        #endregion //DIFF
    }
}
