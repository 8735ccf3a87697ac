/*
 * Defines a PEG grammar for a small expression language that reads arithmetic, comparisons, unary
 * minus and not, a ternary, parenthesised groups, numbers, names, true and false, and
 * double-quoted strings. Each rule method returns whether it matched and wraps its body in TreeNT
 * with a numeric id, and GetRuleNameFromId maps those ids back to names. Parsing starts at
 * ExpressionMain, which descends through Expression, Expression2 and BasicExpression down to
 * single-character token rules. Alternatives are joined with ||, so each is tried in order and the
 * first that matches wins. Several rules call Fatal instead of failing once a construct has been
 * clearly opened.
 */
using Evvidor.Onion.Parsing;


namespace ObraRen.QExp {
    using System.IO;



    internal class QExpPeg : Evvidor.Onion.Parsing.PegCharParser {

        public QExpPeg() {
        }

        public QExpPeg(string src, TextWriter FerrOut) : base(src, FerrOut) {
        }

        /// <summary>
        /// Gets a readable rule name by casting the id to EQExpPeg and using its name. An id with
        /// no named value turns into a string of digits, so TryParse catches that case and the base
        /// name is returned instead; any exception also falls back to the base.
        /// </summary>
        public override string GetRuleNameFromId(int id) {
            try {
                EQExpPeg _id = (EQExpPeg)id;
                string sId = _id.ToString();
                int iInt;
                if (int.TryParse(sId, out iInt))
                    return base.GetRuleNameFromId(id);
                return sId;
            } catch (System.Exception) {
                return base.GetRuleNameFromId(id);
            }
        }

        /// <summary>
        /// Reports the encoding settings from the two static fields below.
        /// </summary>
        public override void GetProperties(out EncodingClass encoding, out UnicodeDetection detection) {
            encoding = encodingClass; detection = unicodeDetection;
        }






        /// <summary>
        /// These fields are static, so changing them affects every QExpPeg instance, including
        /// parsers already created.
        /// </summary>
        public static EncodingClass encodingClass = EncodingClass.unicode;

        public static UnicodeDetection unicodeDetection = UnicodeDetection.FirstCharIsAscii;

        /// <summary>
        /// Root rule with id 0. It allows whitespace on both sides of one Expression and then
        /// requires end of input. When nothing matches, it reports "Invalid syntax." through Fatal
        /// and does not just return false.
        /// </summary>
        public bool ExpressionMain() {
            return this.TreeNT(0, delegate () {
                return this.And(delegate () {
                    return this.S() && this.And(delegate () {
                        return this.Expression() && this.S() && this.expect_file_end();
                    });
                }) || this.Fatal("Invalid syntax.");
            });
        }

        /// <summary>
        /// The ternary form is tried first. If it fails, Expression2 is tried from the same
        /// starting point, so a plain "a + b" is read by the second alternative.
        /// </summary>
        public bool Expression() {
            return this.TreeNT(10, delegate () {
                return this.And(delegate () {
                    return this.TernaryExpression() && this.S();
                }) || this.And(delegate () {
                    return this.Expression2() && this.S();
                });
            });
        }

        /// <summary>
        /// The condition is an Expression2, so a ternary used as a condition needs parentheses.
        /// Both branches are full Expressions, so "a ? b : c ? d : e" nests to the right as a ? b :
        /// (c ? d : e).
        /// </summary>
        public bool TernaryExpression() {
            return this.TreeNT(20, delegate () {
                return this.And(delegate () {
                    return this.Expression2() && this.S() && this.TERNARYOP() && this.S() && this.Expression() && this.S() && this.COLON() && this.S() && this.Expression() && this.S();
                });
            });
        }

        /// <summary>
        /// The unary form is tried first, and its operand is a whole Expression. So "-1 + 2" is
        /// read as -(1 + 2), not (-1) + 2.
        /// </summary>
        public bool Expression2() {
            return this.TreeNT(30, delegate () {
                return this.And(delegate () {
                    return this.UnaryExpression() && this.S();
                }) || this.And(delegate () {
                    return this.BinaryExpression() && this.S();
                }) || this.And(delegate () {
                    return this.BasicExpression() && this.S();
                });
            });
        }

        public bool UnaryExpression() {
            return this.TreeNT(40, delegate () {
                return this.And(delegate () {
                    return this.UnaryOperator() && this.S() && this.Expression() && this.S();
                });
            });
        }

        /// <summary>
        /// The left side is a single BasicExpression and the right side is a whole Expression, so
        /// chains group to the right with no precedence. "1 - 2 - 3" becomes 1 - (2 - 3), and "2 *
        /// 3 + 4" becomes 2 * (3 + 4).
        /// </summary>
        public bool BinaryExpression() {
            return this.TreeNT(50, delegate () {
                return this.And(delegate () {
                    return this.BasicExpression() && this.S() && this.Operator() && this.S() && this.Expression() && this.S();
                });
            });
        }

        /// <summary>
        /// BooleanLiteralExpression is tried before Term so that true and false become literals and
        /// not names. Number is tried after Term with no conflict, because an ID cannot start with
        /// a digit.
        /// </summary>
        public bool BasicExpression() {
            return this.TreeNT(60, delegate () {
                return this.And(delegate () {
                    return this.ParentesisExpression() && this.S();
                }) || this.And(delegate () {
                    return this.BooleanLiteralExpression() && this.S();
                }) || this.And(delegate () {
                    return this.LiteralExpression() && this.S();
                }) || this.And(delegate () {
                    return this.Term() && this.S();
                }) || this.And(delegate () {
                    return this.NumberExpression() && this.S();
                });
            });
        }

        /// <summary>
        /// Once "(" and an inner Expression have matched, a missing ")" is a hard error, not a
        /// failed alternative. For example, "(1" stops parsing with "&lt;&lt;RPAREN&gt;&gt;
        /// expected.".
        /// </summary>
        public bool ParentesisExpression() {
            return this.TreeNT(70, delegate () {
                return this.And(delegate () {
                    return this.LPAREN() && this.S() && this.Expression() && this.S() && (this.RPAREN() || this.Fatal("<<RPAREN>> expected.")) && this.S();
                });
            });
        }

        public bool NumberExpression() {
            return this.TreeNT(80, delegate () {
                return this.And(delegate () {
                    return this.Number() && this.S();
                });
            });
        }

        /// <summary>
        /// STRING_CONTENT cannot match a double quote, so the content ends at the first quote. It
        /// can also end at a control character such as a newline or at end of input, and in those
        /// cases the second QUOTE fails and Fatal is raised.
        /// </summary>
        public bool LiteralExpression() {
            return this.TreeNT(90, delegate () {
                return this.And(delegate () {
                    return this.QUOTE() && this.S() && this.STRING_CONTENT() && this.S() && (this.QUOTE() || this.Fatal("<<QUOTE>> expected.")) && this.S();
                });
            });
        }

        public bool BooleanLiteralExpression() {
            return this.TreeNT(100, delegate () {
                return this.And(delegate () {
                    return this.BOOL_KEYWORD() && this.S();
                });
            });
        }

        /// <summary>
        /// A name is a single ID token. Dotted or indexed access is not part of this rule.
        /// </summary>
        public bool Term() {
            return this.TreeNT(110, delegate () {
                return this.And(delegate () {
                    return this.ID() && this.S();
                });
            });
        }

        /// <summary>
        /// Only "-" and "!" can start a unary expression.
        /// </summary>
        public bool UnaryOperator() {
            return this.TreeNT(120, delegate () {
                return this.MINUS() || this.NOT();
            });
        }

        public bool Operator() {
            return this.TreeNT(130, delegate () {
                // Alternatives are tried in order, and the first match wins; two-character
                // operators come before their one-character prefixes.
                return this.PLUS() || this.MINUS() || this.DIVIDE() || this.MULTIPLY() || this.GTE() || this.LTE() || this.GT() || this.LT() || this.EQ() || this.NEQ();
            });
        }

        /// <summary>
        /// One or more ASCII digits, with no sign, decimal point or exponent. A negative number is
        /// read through UnaryExpression. Input such as "1a" matches Number for "1", and then
        /// expect_file_end fails on "a".
        /// </summary>
        public bool Number() {
            return this.TreeNT(140, delegate () {
                return this.PlusRepeat(delegate () {
                    return this.In('0', '9');
                });
            });
        }

        /// <summary>
        /// The first character must be an ASCII letter or an underscore, and the rest may also
        /// include digits. So "_a1" matches and "1a" does not.
        /// </summary>
        public bool ID() {
            return this.TreeNT(150, delegate () {
                return this.And(delegate () {
                    return (this.In('A', 'Z', 'a', 'z') || this.OneOf("_")) && this.OptRepeat(delegate () {
                        return this.In('A', 'Z', 'a', 'z', '0', '9') || this.OneOf("_");
                    });
                });
            });
        }

        public bool GT() {
            return this.TreeNT(160, delegate () {
                return this.Char('>');
            });
        }

        public bool LT() {
            return this.TreeNT(170, delegate () {
                return this.Char('<');
            });
        }

        /// <summary>
        /// Matches the two-character sequence "&gt;=" in a single rule; LTE, EQ and NEQ below work
        /// the same way.
        /// </summary>
        public bool GTE() {
            return this.TreeNT(180, delegate () {
                return this.Char('>', '=');
            });
        }

        public bool LTE() {
            return this.TreeNT(190, delegate () {
                return this.Char('<', '=');
            });
        }

        public bool EQ() {
            return this.TreeNT(200, delegate () {
                return this.Char('=', '=');
            });
        }

        public bool NEQ() {
            return this.TreeNT(210, delegate () {
                return this.Char('!', '=');
            });
        }

        public bool NOT() {
            return this.TreeNT(220, delegate () {
                return this.Char('!');
            });
        }

        public bool BOOL_KEYWORD() {
            return this.TreeNT(230, delegate () {
                // The keyword must not go on as a name, so "trueValue" is read as a Term.
                return (this.TRUE() || this.FALSE()) && this.Not(delegate () {
                    return this.In('A', 'Z', 'a', 'z', '0', '9') || this.OneOf("_");
                });
            });
        }

        /// <summary>
        /// Matches the letters "true" with no check of what follows; BOOL_KEYWORD adds that check.
        /// </summary>
        public bool TRUE() {
            return this.TreeNT(240, delegate () {
                return this.Char('t', 'r', 'u', 'e');
            });
        }

        public bool FALSE() {
            return this.TreeNT(250, delegate () {
                return this.Char('f', 'a', 'l', 's', 'e');
            });
        }

        public bool PLUS() {
            return this.TreeNT(260, delegate () {
                return this.Char('+');
            });
        }

        public bool MINUS() {
            return this.TreeNT(270, delegate () {
                return this.Char('-');
            });
        }

        public bool DIVIDE() {
            return this.TreeNT(280, delegate () {
                return this.Char('/');
            });
        }

        public bool MULTIPLY() {
            return this.TreeNT(290, delegate () {
                return this.Char('*');
            });
        }

        public bool LPAREN() {
            return this.TreeNT(300, delegate () {
                return this.Char('(');
            });
        }

        public bool RPAREN() {
            return this.TreeNT(310, delegate () {
                return this.Char(')');
            });
        }

        public bool QUOTE() {
            return this.TreeNT(320, delegate () {
                return this.Char('"');
            });
        }

        public bool TERNARYOP() {
            return this.TreeNT(330, delegate () {
                return this.Char('?');
            });
        }

        public bool COLON() {
            return this.TreeNT(340, delegate () {
                return this.Char(':');
            });
        }

        public bool SEMI() {
            return this.TreeNT(350, delegate () {
                return this.Char(';');
            });
        }

        /// <summary>
        /// The two ranges are space through "!" and "#" through U+FFFF. Together they leave out the
        /// double quote (U+0022) and every control character below space, so there is no escape for
        /// a quote inside a string. The content may be empty.
        /// </summary>
        public bool STRING_CONTENT() {
            return this.TreeNT(360, delegate () {
                return this.OptRepeat(delegate () {
                    return this.In(' ', '!', '#', (char)0xFFFF);
                });
            });
        }

        /// <summary>
        /// Reads a complete quoted string with no whitespace skipping and no Fatal. A missing
        /// closing quote just makes the rule fail.
        /// </summary>
        public bool STRING_LITERAL() {
            return this.TreeNT(370, delegate () {
                return this.And(delegate () {
                    return this.QUOTE() && this.OptRepeat(delegate () {
                        return this.In(' ', '!', '#', (char)0xFFFF);
                    }) && this.QUOTE();
                });
            });
        }

        /// <summary>
        /// Not(Any) succeeds only when no character is left. Otherwise Fatal reports the leftover
        /// data.
        /// </summary>
        public bool expect_file_end() {
            return this.Not(delegate () {
                return this.Any();
            }) || this.Fatal("Non-valid data before end of file.");
        }

        /// <summary>
        /// Skips zero or more spaces, newlines, carriage returns, tabs or vertical tabs. Because of
        /// that it always succeeds, even when nothing is skipped.
        /// </summary>
        public bool S() {
            return this.OptRepeat(delegate () {
                return this.OneOf(" \n\r\t\x0B");
            });
        }

        /// <summary>
        /// Matches exactly one whitespace character and fails on anything else.
        /// </summary>
        public bool SM() {
            return this.OneOf(" \n\r\t\x0B");
        }

        /// <summary>
        /// Skips any mix of block comments, line comments and whitespace. It always succeeds, like
        /// S.
        /// </summary>
        public bool SC() {
            return this.OptRepeat(delegate () {
                return this.c_comment() || this.l_comment() || this.S();
            });
        }

        /// <summary>
        /// A line comment must end with "\n" or "\r". A "//" comment that runs to end of input
        /// without a line break therefore does not match.
        /// </summary>
        public bool l_comment() {
            return this.And(delegate () {
                return this.Char('/', '/') && this.OptRepeat(delegate () {
                    return this.And(delegate () {
                        return this.Not(delegate () {
                            return this.OneOf("\n\r");
                        }) && this.Any();
                    });
                }) && this.OneOf("\n\r");
            });
        }

        public bool c_comment() {
            return this.And(delegate () {
                return this.Char('/', '*') && (this.And(delegate () {
                    return this.OptRepeat(delegate () {
                        return this.And(delegate () {
                            return this.Not(delegate () {
                                return this.Char('*', '/');
                            }) && this.Any();
                        });
                    }) && this.Char('*', '/');
                }) || this.Fatal("multi-line comment not closed before end of file. Expecting */."));
            });
        }
    }
}
