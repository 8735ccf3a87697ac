/*
 * Type-checks questionnaire expressions and style settings, using type names held as plain strings
 * such as "integer" or "boolean". The CalculateTypeFor overloads give the result type of a unary
 * or binary operator, or the marker string "error" when the operands don't fit. The
 * OperatorSupportTypes methods only test for that marker. Binary arithmetic widens mixed numeric
 * operands through CoherceTypesForPrecision. PredefinedStyleProperties builds a case-insensitive
 * table of style properties on first use and answers whether a key or value is defined, valid or
 * known, and which control suits each question type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObraRen.QL;

namespace ObraRen.Validators
{
    public static class TypeUtils
    {
        /// <summary>
        /// Unary form: true unless CalculateTypeFor returns "error", so "!" on "boolean" and "-" on
        /// a numeric type pass, and anything else fails.
        /// </summary>
        public static bool OperatorSupportTypes(string operatorName, string type1)
        {   
            var calcType1 = CalculateTypeFor(operatorName, type1);
            return !"error".Equals(calcType1);
        }

        /// <summary>
        /// Binary form with the same rule: "+" on "integer" and "money" passes, while "+" on
        /// "string" and "string" fails.
        /// </summary>
        public static bool OperatorSupportTypes(string operatorName, string type1, string type2)
        {
            var calcType = CalculateTypeFor(operatorName, type1, type2);

            return !"error".Equals(calcType);
        }

        /// <summary>
        /// The six type names a question can carry; any other string, null included, falls to the
        /// default case and gives false.
        /// </summary>
        public static bool IsPrimitiveType(string typeData) 
        {
            switch (typeData)
            {
                case "integer":
                case "decimal":
                case "money":
                case "string":
                case "boolean":
                case "date":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The subset of primitive types that arithmetic and ordering comparisons accept; date is
        /// not in it.
        /// </summary>
        public static bool IsNumericType(string typeData)
        {
            switch (typeData)
            {
                case "integer":
                case "decimal":
                case "money":
                    return true;
                default:
                    return false;
            }
        }

        
        /// <summary>
        /// Logical not keeps boolean, and unary minus keeps the operand's own numeric type, so "-"
        /// on "money" gives "money". Every other pair, such as "!" on "integer", yields "error".
        /// </summary>
        internal static string CalculateTypeFor(string operatorName, string type1)
        {
            if("!".Equals(operatorName)
                && "boolean".Equals(type1))
            {
                return "boolean";
            }
            else if("-".Equals(operatorName) && IsNumericType(type1))
            {
                return type1;
            }

            return "error";
        }

        /// <summary>
        /// Operators fall into three groups: arithmetic widens two numeric operands, ordering
        /// comparisons give boolean, and equality gives boolean for equatable operands. An unknown
        /// operator, or arithmetic on a non-numeric operand, falls through to "error".
        /// </summary>
        internal static string CalculateTypeFor(string operatorName, string type1, string type2)
        {
            if("+".Equals(operatorName)
                || "-".Equals(operatorName)
                || "*".Equals(operatorName)
                || "/".Equals(operatorName))
            {
                if(IsNumericType(type1) && IsNumericType(type2))
                {
                    return CoherceTypesForPrecision(type1, type2);
                }
            }
            else if("<".Equals(operatorName)
                || ">".Equals(operatorName)
                || ">=".Equals(operatorName)
                || "<=".Equals(operatorName))
            {
                    // Two numeric operands or two dates compare to a boolean.
                    if((IsNumericType(type1) && IsNumericType(type2))
                        || (IsDate(type1) && IsDate(type2)))
                    {
                        return "boolean";
                    }
                    else
                    {
                        return "error";
                    }
            }
            else if("==".Equals(operatorName)
                || "!=".Equals(operatorName))
            {
                // Same-typed operands of any kind pass, so "string" == "string" is allowed, and so
                // are mixed numeric types such as integer with money.
                if(AreTypeEquatable(type1, type2))
                {
                    return "boolean";
                }
            }

            return "error";
        }

        /// <summary>
        /// type1 must not be null, because its Equals method is called. Any identical pair counts
        /// as equatable, even two names that are not primitive types.
        /// </summary>
        private static bool AreTypeEquatable(string type1, string type2)
        {
            if(type1.Equals(type2))
            {
                return true;
            }

            if(IsNumericType(type1) && IsNumericType(type2))
            {
                return true;
            }

            return false;
        }

        private static bool IsDate(string typeData)
        {
            return "date".Equals(typeData);
        }

        /// <summary>
        /// Picks the wider of two numeric types, ordered integer &lt; decimal &lt; money. For
        /// example, integer with decimal gives "decimal", and decimal with money gives "money".
        /// Equal types return unchanged. Any other mixed pair gives "error".
        /// </summary>
        private static string CoherceTypesForPrecision(string type1, string type2)
        {
            if(type1.Equals(type2))
            {
                return type1;
            }
            
            switch (type1)
            {
                case "integer":
                    //If integer and money, return money
                    if ("money".Equals(type2))
                    {
                        return "money";
                    }
                    //If integer and decimal, return decimal
                    else if ("decimal".Equals(type2))
                    {
                        return "decimal";
                    }
                    else
                    {
                        return "error";
                    }
                case "decimal":
                    if ("money".Equals(type2))
                    {
                        return "money";
                    }
                    else if ("integer".Equals(type2))
                    {
                        return "decimal";
                    }
                    else
                    {
                        return "error";
                    }
                // Money outranks both other numeric types, so both branches return money.
                case "money":
                    if ("decimal".Equals(type2))
                    {
                        return "money";
                    }
                    else if ("integer".Equals(type2))
                    {
                        return "money";
                    }
                    else
                    {
                        return "error";
                    }
                default:
                    return "error";
            }

        }

        /// <summary>
        /// Exact, case-sensitive match, so "Boolean" gives false.
        /// </summary>
        internal static bool IsBoolean(string calcType1)
        {
            return "boolean".Equals(calcType1);
        }

        /// <summary>
        /// Maps a literal to its question type: a value with no fractional part, such as 42.0m,
        /// gives "integer", while 42.5m gives "decimal". A value outside the int range gives
        /// "decimal".
        /// </summary>
        internal static string CalculateTypeFor(decimal num)
        {
            // The range check must come first, because casting a decimal outside the int range
            // throws OverflowException. For example, 3000000000m returns "decimal" here.
            if (num < int.MinValue || num > int.MaxValue)
            {
                return "decimal";
            }
            // The cast truncates toward zero, so 42.5m becomes 42 and fails the equality test
            // below. Likewise -0.5m becomes 0 and also gives "decimal".
            var intValue = (int)num;

            if(intValue == num)
            {
                return "integer";
            }

            return "decimal";
        }
    }


    public static class PredefinedStyleProperties
    {

        /// <summary>
        /// Null until Properties is first read, then reused for every later lookup.
        /// </summary>
        private static IDictionary<string, DefinedStyleProperty> _properties;

        /// <summary>
        /// Every lookup method below reads through this getter, so the table is built the first
        /// time any of them runs.
        /// </summary>
        public static IDictionary<string, DefinedStyleProperty> Properties
        {
            get {
                if(_properties == null)
                {
                    _properties = CreateProperties();
                }
                return _properties;
            }
        }

        private static IDictionary<string, DefinedStyleProperty> CreateProperties()
        {
            // Keys compare case-insensitively, so "color" and "COLOR" both find the Color entry.
            var props = new Dictionary<string, DefinedStyleProperty>(StringComparer.OrdinalIgnoreCase);

            // Open list: ClosedValues is false, so any colour is valid, while only the listed
            // names count as known.
            var color = new DefinedStyleProperty
            {
                Name = "Color",
                ClosedValues = false,
                Values = new List<string>(new []{
                    "Black", "White", "Green", "Yellow", "Red"
                }),
                ProvideWarningIfNotFound = true,
                ProvideErrorIfNotFound = false
            };

            // Closed list: only these names pass IsValidValueForProperty. They are the same
            // strings that IsControlValidForType and GetDefaultControlForType compare against.
            var control = new DefinedStyleProperty
            {
                Name = "Control",
                ClosedValues = true,
                Values = new List<string>(new[]{
                    "combobox", "checkbox", "radio", "text", "textarea"
                }),
                ProvideWarningIfNotFound = true,
                ProvideErrorIfNotFound = false
            };

            var fontStyle = new DefinedStyleProperty
            {
                Name = "FontStyle",
                ClosedValues = true,
                Values = new List<string>(new[]{
                    "Italic", "Normal", "Bold", "Underline"
                }),
                ProvideWarningIfNotFound = true,
                ProvideErrorIfNotFound = false
            };

            // No listed values, so every font is valid but none is known.
            var font = new DefinedStyleProperty
            {
                Name = "Font",
                ClosedValues = false,
                Values = new List<string>(new string[] {}),
                ProvideWarningIfNotFound = false,
                ProvideErrorIfNotFound = false
            };

            // Add throws on a repeated key, so each Name must be distinct when case is ignored.
            props.Add(color.Name, color);
            props.Add(control.Name, control);
            props.Add(fontStyle.Name, fontStyle);
            props.Add(font.Name, font);

            return props;
        }

        public static bool IsDefinedProperty(string key)
        {
            return Properties.ContainsKey(key);
        }

        /// <summary>
        /// An unknown key is invalid, an open property accepts any value, and a closed one needs a
        /// case-insensitive match in Values. For example, "Bold" and "bold" both pass for
        /// FontStyle.
        /// </summary>
        public static bool IsValidValueForProperty(string key, string value)
        {
            if(!Properties.ContainsKey(key))
            {
                return false;
            }

            var styleProperty = Properties[key];
            
            if(!styleProperty.ClosedValues)
            {
                return true;
            }            

            return styleProperty.Values.Contains(value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unlike IsValidValueForProperty, this ignores ClosedValues and checks only the list, so
        /// an unlisted colour is valid but not known.
        /// </summary>
        public static bool IsKnownValueForProperty(string key, string value)
        {
            if(!Properties.ContainsKey(key))
            {
                return false;
            }

            var styleProperty = Properties[key];
            return styleProperty.Values.Contains(value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Control names must match exactly, case included. Boolean questions take radio, combobox
        /// or checkbox; string questions take text or textarea; money, decimal, date and integer
        /// take text only. Any other type gives false.
        /// </summary>
        public static bool IsControlValidForType(QuestionType type, string controlValue)
        {
         
            switch (type)
            {
                case QuestionType.Boolean:
                    if ("radio".Equals(controlValue) ||
                        "combobox".Equals(controlValue) ||
                        "checkbox".Equals(controlValue))
                        return true;
                    else
                        return false;
                case QuestionType.Money:
                case QuestionType.Decimal:
                case QuestionType.Date:
                    if ("text".Equals(controlValue))
                        return true;
                    else
                        return false;
                case QuestionType.Integer:
                    if ("text".Equals(controlValue))
                        return true;
                    else
                        return false;
                case QuestionType.String:
                    if ("text".Equals(controlValue) ||
                        "textarea".Equals(controlValue))
                        return true;
                    else
                        return false;
                default:
                    return false;                
            }
     
        }

        /// <summary>
        /// Every type except boolean defaults to "text".
        /// </summary>
        internal static string GetDefaultControlForType(QuestionType questionType)
        {
            // For each named type, the result is a control that IsControlValidForType accepts for
            // that same type, for example checkbox for Boolean.
            switch (questionType)
            {
                case QuestionType.Boolean:
                    return "checkbox";

                case QuestionType.Money:
                case QuestionType.Decimal:
                case QuestionType.Date:
                    return "text";

                case QuestionType.Integer:
                    return "text";

                case QuestionType.String:
                    return "text";

                default:
                    return "text";
            }
        }
    }

    /// <summary>
    /// One entry of the style table: Values lists the known values, and ClosedValues decides
    /// whether only those values are valid.
    /// </summary>
    public class DefinedStyleProperty
    {
        public string Name { get; set; }
        public IList<string> Values { get; set; }
        public bool ClosedValues { get; set; }
        public bool ProvideWarningIfNotFound { get; set; }
        public bool ProvideErrorIfNotFound { get; set; }
    }
}
