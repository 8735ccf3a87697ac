/*
 * Parses a form language by recursive descent over characters: Form expects form, a name and
 * braces, and each item inside is either a question (a name, a colon, a quoted label, another name
 * and an optional parenthesized expression) or an if block holding more items. Each rule method
 * tries to match at the current position and returns whether it did, and alternatives joined by ||
 * are tried in order, so branch order decides which one wins. All rules except expect_file_end and
 * the whitespace and comment rules pass their EQLPeg value to TreeNT, and GetRuleNameFromId maps
 * those values back to names. Until a construct's opening tokens match, its rule fails quietly so
 * the caller can try something else; after that, a missing piece goes to Fatal with a message
 * naming it.
 */
using System;
using Evvidor.Onion;
using Evvidor.Onion.Parsing;
namespace ObraRen.QL {
    internal class QLPeg : Evvidor.Onion.Parsing.PegCharParser {
        public QLPeg() : base () { }
        public QLPeg(string src, System.IO.TextWriter FerrOut) : base(src, FerrOut) { }
        /// <summary>
        /// Casting an int to the enum does not throw even when no member has that value; ToString
        /// then gives the digits, which int.TryParse detects. So 20 gives "Question", while 25 or
        /// 9999 give "25" or "9999" and fall back to the base class's naming.
        /// </summary>
        public override string GetRuleNameFromId(int id) {
            try	{
                EQLPeg e = (EQLPeg) id;
                string nt = e.ToString();
                int i;
                if (int.TryParse(nt, out i))
                    return base.GetRuleNameFromId(id);
                else
                    return nt;
            }
            catch (System.Exception) {
                return base.GetRuleNameFromId(id);
            }
        }
        /// <summary>
        /// Reports the two static fields below rather than per-instance values, so assigning either
        /// one changes what every QLPeg reports from then on.
        /// </summary>
        public override void GetProperties(out EncodingClass encoding, out UnicodeDetection detection) {
            encoding = encodingClass;
            detection = unicodeDetection;
        }
		/// <summary>
		/// GetProperties hands both settings to the base parser.
		/// </summary>
		public static  EncodingClass encodingClass = EncodingClass.unicode;
		public static  UnicodeDetection unicodeDetection = UnicodeDetection.FirstCharIsAscii;

		/// <summary>
		/// Reads the whole input: optional whitespace, the keyword form, a name, items in braces,
		/// then only whitespace to the end. Once form has matched, a missing name or brace goes to
		/// Fatal with its own message. If form itself does not match, for example on empty input,
		/// the inner body returns false and the outer Fatal reports "Invalid syntax.".
		/// </summary>
		public  bool Form() {			// Nonterminal: Form
		    return TreeNT(
		        (int) EQLPeg.Form,
		        delegate {
		            return And(delegate {
		                return S() && And(delegate {
		                    if (
		                        FORM() &&
		                        S() 
		                        ) {
		                        if (ID() || Fatal("<<ID>> expected.")) {
		                            if (S()
		                                ) {
		                                if (LBRACKET() || Fatal("<<LBRACKET>> expected.")) {
		                                    // Items are read until one fails to match, and a
		                                    // malformed item ends the loop quietly, so the error
		                                    // shows up at the closing brace: in form f { age "x"
		                                    // int } the colon is missing, Question returns false,
		                                    // and Fatal reports <<RBRACKET>> expected.
		                                    if (S() && OptRepeat(delegate {
		                                        return And(delegate {
		                                            return BlockItem() && S();
		                                        });
		                                    })
		                                        ) {
		                                        if (RBRACKET() || Fatal("<<RBRACKET>> expected."))
		                                            if (S() &&
		                                                expect_file_end()
		                                                )
		                                                return true;
		                                    }
		                                }
		                            }
		                        }
		                    }
		                    return false;
		                });
		            }) || Fatal("Invalid syntax.");
		        }
		    );
		}

		/// <summary>
		/// Tries an if block before a question. IfClause comes back here for its own items, so if
		/// blocks can sit inside if blocks.
		/// </summary>
		public  bool BlockItem() {			// Nonterminal: BlockItem
		    return TreeNT(
		        (int) EQLPeg.BlockItem,
		        delegate {
		            return
		                And(delegate {
		                    return IfClause() && S();
		                })
		            ||
		                And(delegate {
		                    return Question() && S();
		                })
		            ;
		        }
		    );
		}

		/// <summary>
		/// Reads one question, for example age: "Your age?" integer (a + 1), where the part in
		/// parentheses is optional. Only the first name and the colon are tried quietly; after
		/// them, a missing quote or second name goes to Fatal.
		/// </summary>
		public  bool Question() {			// Nonterminal: Question
		    return TreeNT(
		        (int) EQLPeg.Question,
		        delegate {
		            return And(delegate {
		                if (
		                    ID() && S() &&
		                    COLON() && S()
		                    ) {
		                    if (QUOTE() || Fatal("<<QUOTE>> expected.")) {
		                        // The S after the opening quote eats leading whitespace, so the
		                        // content of "  Hi" is just Hi, while trailing spaces in "Hi  "
		                        // stay in the content because STRING_CONTENT accepts spaces.
		                        if (S() &&
		                            STRING_CONTENT() && S()
		                            ) {
		                            // A label stops at a line break, so a label that breaks onto a
		                            // second line leaves text where the closing quote should be,
		                            // and Fatal reports <<QUOTE>> expected.
		                            if (QUOTE() || Fatal("<<QUOTE>> expected.")) {
		                                if (S()) {
		                                    if (ID() || Fatal("<<ID>> expected.")) {
		                                        if (S() &&
		                                            Option(delegate {
		                                                return And(delegate {
		                                                    if (
		                                                        LPARAM() && S() &&
		                                                        Expression() && S()
		                                                        ) {
		                                                        if (RPARAM() || Fatal("<<RPARAM>> expected."))
		                                                            if (S())
		                                                                return true;
		                                                    }
		                                                    return false;
		                                                });
		                                            })
		                                            ) {
		                                            return true;
		                                        }
		                                    }
		                                }
		                            }
		                        }
		                    }
		                }
		                return false;
		            });
		        }
		    );
		}

		/// <summary>
		/// Reads if, a condition in parentheses, and items in braces that are BlockItems as in
		/// Form. Once IF matches, the brackets and braces are required, and a missing one goes to
		/// Fatal.
		/// </summary>
		public  bool IfClause() {			// Nonterminal: IfClause
		    return TreeNT(
		        (int) EQLPeg.IfClause,
		        delegate {
		            return And(delegate {
		                if (
		                    IF() && S()
		                    ) {
		                    // IF accepts if followed by a colon, so the text if: "Label" x stops
		                    // here with Fatal reporting <<LPARAM>> expected and never reaches
		                    // Question; a question cannot be named if.
		                    if (LPARAM() || Fatal("<<LPARAM>> expected.")) {
		                        // A malformed condition only makes this rule return false, without
		                        // calling Fatal.
		                        if (S() &&
		                            Expression() && S()
		                            ) {
		                            if (RPARAM() || Fatal("<<RPARAM>> expected.")) {
		                                if (S()) {
		                                    if (LBRACKET() || Fatal("<<LBRACKET>> expected.")) {
		                                        if (S() &&
		                                            OptRepeat(delegate {
		                                                return And(delegate {
		                                                    return BlockItem() && S();
		                                                });
		                                            })
		                                            ) {
		                                            if (RBRACKET() || Fatal("<<RBRACKET>> expected."))
		                                                if (S())
		                                                    return true;
		                                        }
		                                    }
		                                }
		                            }
		                        }
		                    }
		                }
		                return false;
		            });
		        }
		    );
		}

		public  bool FORM() {			// Nonterminal: FORM
		    return TreeNT(
		        (int) EQLPeg.FORM,
		        delegate {
		            return
		                Char('f', 'o', 'r', 'm')
		            ;
		        }
		    );
		}
		/// <summary>
		/// Matches the same ( as LPAREN, but under its own id, so brackets around a question's
		/// expression or an if condition can be told apart from grouping brackets in
		/// ParentesisExpression.
		/// </summary>
		public  bool LPARAM() {			// Nonterminal: LPARAM
		    return TreeNT(
		        (int) EQLPeg.LPARAM,
		        delegate {
		            return
		                Char('(')
		            ;
		        }
		    );
		}
		public  bool RPARAM() {			// Nonterminal: RPARAM
		    return TreeNT(
		        (int) EQLPeg.RPARAM,
		        delegate {
		            return
		                Char(')')
		            ;
		        }
		    );
		}
		public  bool LBRACKET() {			// Nonterminal: LBRACKET
		    return TreeNT(
		        (int) EQLPeg.LBRACKET,
		        delegate {
		            return
		                Char('{')
		            ;
		        }
		    );
		}
		public  bool RBRACKET() {			// Nonterminal: RBRACKET
		    return TreeNT(
		        (int) EQLPeg.RBRACKET,
		        delegate {
		            return
		                Char('}')
		            ;
		        }
		    );
		}
		public  bool IF() {			// Nonterminal: IF
		    return TreeNT(
		        (int) EQLPeg.IF,
		        delegate {
		            // The keyword must not go on as a name, so a question such as iffy is read
		            // as a question.
		            return
		                Char('i', 'f') && Not(delegate {
		                    return In('A', 'Z', 'a', 'z', '0', '9') || OneOf("_");
		                })
		            ;
		        }
		    );
		}
		/// <summary>
		/// Matches the same text as Expression followed by whitespace, under its own id.
		/// </summary>
		public  bool ExpressionMain() {			// Nonterminal: ExpressionMain
		    return TreeNT(
		        (int) EQLPeg.ExpressionMain,
		        delegate {
		            return And(delegate {
		                return Expression() && S();
		            });
		        }
		    );
		}

		/// <summary>
		/// Tries the ternary form first. TernaryExpression begins with Expression2, so for a + 1
		/// the Expression2 match is made, the ? is missing, and the second alternative parses a + 1
		/// again from the same spot.
		/// </summary>
		public  bool Expression() {			// Nonterminal: Expression
		    return TreeNT(
		        (int) EQLPeg.Expression,
		        delegate {
		            return
		                And(delegate {
		                    return TernaryExpression() && S();
		                })
		            ||
		                And(delegate {
		                    return Expression2() && S();
		                })
		            ;
		        }
		    );
		}

		/// <summary>
		/// Both branches are full Expressions, so a ? b : c ? d : e puts the second ternary in the
		/// else branch.
		/// </summary>
		public  bool TernaryExpression() {			// Nonterminal: TernaryExpression
		    return TreeNT(
		        (int) EQLPeg.TernaryExpression,
		        delegate {
		            return And(delegate {
		                return Expression2() && S() &&
		                    TERNARYOP() && S() &&
		                    Expression() && S() &&
		                    COLON() && S() &&
		                    Expression() && S();
		            });
		        }
		    );
		}

		/// <summary>
		/// BinaryExpression is tried before BasicExpression so that in a + 1 the a is not taken
		/// alone, which would leave + 1 unread.
		/// </summary>
		public  bool Expression2() {			// Nonterminal: Expression2
		    return TreeNT(
		        (int) EQLPeg.Expression2,
		        delegate {
		            return
		                And(delegate {
		                    return UnaryExpression() && S();
		                })
		            ||
		                And(delegate {
		                    return BinaryExpression() && S();
		                })
		            ||
		                And(delegate {
		                    return BasicExpression() && S();
		                })
		            ;
		        }
		    );
		}

		/// <summary>
		/// The operand is a whole Expression, so -a + b is read as minus applied to a + b.
		/// </summary>
		public  bool UnaryExpression() {			// Nonterminal: UnaryExpression
		    return TreeNT(
		        (int) EQLPeg.UnaryExpression,
		        delegate {
		            return And(delegate {
		                return UnaryOperator() && S() && Expression() && S();
		            });
		        }
		    );
		}

		/// <summary>
		/// The left side is one BasicExpression and the right side a whole Expression, so chains
		/// group to the right whatever the operators: 1 - 2 - 3 is 1 - (2 - 3), and 2 * 3 + 4 is 2
		/// * (3 + 4).
		/// </summary>
		public  bool BinaryExpression() {			// Nonterminal: BinaryExpression
		    return TreeNT(
		        (int) EQLPeg.BinaryExpression,
		        delegate {
		            return And(delegate {
		                return BasicExpression() && S() && Operator() && S() &&
		                    Expression() && S();
		            });
		        }
		    );
		}

		/// <summary>
		/// BooleanLiteralExpression is tried before Term, so true and false become literals, not
		/// names. Term and NumberExpression cannot both match, since an ID cannot start with a
		/// digit.
		/// </summary>
		public  bool BasicExpression() {			// Nonterminal: BasicExpression
		    return TreeNT(
		        (int) EQLPeg.BasicExpression,
		        delegate {
		            return
		                And(delegate {
		                    return ParentesisExpression() && S();
		                })
		            ||
		                And(delegate {
		                    return BooleanLiteralExpression() && S();
		                })
		            ||
		                And(delegate {
		                    return LiteralExpression() && S();
		                })
		            ||
		                And(delegate {
		                    return Term() && S();
		                })
		            ||
		                And(delegate {
		                    return NumberExpression() && S();
		                })
		            ;
		        }
		    );
		}

		/// <summary>
		/// After ( and an expression, a missing ) goes to Fatal; a ( with no valid expression after
		/// it just returns false.
		/// </summary>
		public  bool ParentesisExpression() {			// Nonterminal: ParentesisExpression
		    return TreeNT(
		        (int) EQLPeg.ParentesisExpression,
		        delegate {
		            return And(delegate {
		                if (
		                    LPAREN() && S() &&
		                    Expression() && S()
		                    ) {
		                    if (RPAREN() || Fatal("<<RPAREN>> expected."))
		                        if (S())
		                            return true;
		                }
		                return false;
		            });
		        }
		    );
		}

		public  bool NumberExpression() {			// Nonterminal: NumberExpression
		    return TreeNT(
		        (int) EQLPeg.NumberExpression,
		        delegate {
		            return And(delegate {
		                return Number() && S();
		            });
		        }
		    );
		}

		/// <summary>
		/// As in a question label, whitespace after the opening quote is skipped and not kept in
		/// STRING_CONTENT.
		/// </summary>
		public  bool LiteralExpression() {			// Nonterminal: LiteralExpression
		    return TreeNT(
		        (int) EQLPeg.LiteralExpression,
		        delegate {
		            return And(delegate {
		                if (
		                    QUOTE() && S() &&
		                    STRING_CONTENT() && S()
		                    ) {
		                    if (QUOTE() || Fatal("<<QUOTE>> expected."))
		                        if (S())
		                            return true;
		                }
		                return false;
		            });
		        }
		    );
		}

		public  bool BooleanLiteralExpression() {			// Nonterminal: BooleanLiteralExpression
		    return TreeNT(
		        (int) EQLPeg.BooleanLiteralExpression,
		        delegate {
		            return And(delegate {
		                return
		                    BOOL_KEYWORD() && S() ;
		            });
		        }
		    );
		}

		public  bool Term() {			// Nonterminal: Term
		    return TreeNT(
		        (int) EQLPeg.Term,
		        delegate {
		            return And(delegate {
		                return ID() && S();
		            });
		        }
		    );
		}

		public  bool UnaryOperator() {			// Nonterminal: UnaryOperator
		    return TreeNT(
		        (int) EQLPeg.UnaryOperator,
		        delegate {
		            return
		                MINUS()
		            ||
		                NOT()
		            ;
		        }
		    );
		}

		/// <summary>
		/// Two-character operators come before their one-character prefixes: in a &gt;= 1, if GT
		/// were tried first it would take &gt; and leave = where an Expression is needed.
		/// </summary>
		public  bool Operator() {			// Nonterminal: Operator
		    return TreeNT(
		        (int) EQLPeg.Operator,
		        delegate {
		            return
		                PLUS()
		            ||
		                MINUS()
		            ||
		                DIVIDE()
		            ||
		                MULTIPLY()
		            ||
		                GTE()
		            ||
		                LTE()
		            ||
		                GT()
		            ||
		                LT()
		            ||
		                EQ()
		            ||
		                NEQ()
		            ;
		        }
		    );
		}

		/// <summary>
		/// One or more ASCII digits, with no sign or decimal point; -5 is parsed as a
		/// UnaryExpression with MINUS applied to 5.
		/// </summary>
		public  bool Number() {			// Nonterminal: Number
		    return TreeNT(
		        (int) EQLPeg.Number,
		        delegate {
		            return
		                    PlusRepeat(delegate {
		                            return In('0', '9');
		                        })
		            ;
		        }
		    );
		}

		/// <summary>
		/// The first character is a letter or underscore, and the rest are letters, digits or
		/// underscores: _a1 and count2 match, while 2count does not. Only ASCII letters count,
		/// since the ranges are A-Z and a-z.
		/// </summary>
		public  bool ID() {			// Nonterminal: ID
		    return TreeNT(
		        (int) EQLPeg.ID,
		        delegate {
		            return And(delegate {
		                return
		                    (In('A', 'Z', 'a', 'z') || OneOf("_")) &&
		                        OptRepeat(delegate {
		                            return
		                                In('A', 'Z', 'a', 'z', '0', '9') || OneOf("_")
		                                ;
		                        })
		                    ;
		            });
		        }
		    );
		}

		public  bool GT() {			// Nonterminal: GT
		    return TreeNT(
		        (int) EQLPeg.GT,
		        delegate {
		            return
		                Char('>')
		            ;
		        }
		    );
		}
		public  bool LT() {			// Nonterminal: LT
		    return TreeNT(
		        (int) EQLPeg.LT,
		        delegate {
		            return
		                Char('<')
		            ;
		        }
		    );
		}
		public  bool GTE() {			// Nonterminal: GTE
		    return TreeNT(
		        (int) EQLPeg.GTE,
		        delegate {
		            return
		                Char('>', '=')
		            ;
		        }
		    );
		}
		public  bool LTE() {			// Nonterminal: LTE
		    return TreeNT(
		        (int) EQLPeg.LTE,
		        delegate {
		            return
		                Char('<', '=')
		            ;
		        }
		    );
		}
		public  bool EQ() {			// Nonterminal: EQ
		    return TreeNT(
		        (int) EQLPeg.EQ,
		        delegate {
		            return
		                Char('=', '=')
		            ;
		        }
		    );
		}
		public  bool NEQ() {			// Nonterminal: NEQ
		    return TreeNT(
		        (int) EQLPeg.NEQ,
		        delegate {
		            return
		                Char('!', '=')
		            ;
		        }
		    );
		}
		public  bool NOT() {			// Nonterminal: NOT
		    return TreeNT(
		        (int) EQLPeg.NOT,
		        delegate {
		            return
		                Char('!')
		            ;
		        }
		    );
		}
		public  bool BOOL_KEYWORD() {			// Nonterminal: BOOL_KEYWORD
		    return TreeNT(
		        (int) EQLPeg.BOOL_KEYWORD,
		        delegate {
		            // The keyword must not go on as a name, so trueValue is read as a Term.
		            return
		                (TRUE()
		            ||
		                FALSE()) && Not(delegate {
		                    return In('A', 'Z', 'a', 'z', '0', '9') || OneOf("_");
		                })
		            ;
		        }
		    );
		}

		public  bool TRUE() {			// Nonterminal: TRUE
		    return TreeNT(
		        (int) EQLPeg.TRUE,
		        delegate {
		            return
		                Char('t', 'r', 'u', 'e')
		            ;
		        }
		    );
		}

		public  bool FALSE() {			// Nonterminal: FALSE
		    return TreeNT(
		        (int) EQLPeg.FALSE,
		        delegate {
		            return
		                Char('f', 'a', 'l', 's', 'e')
		            ;
		        }
		    );
		}
		public  bool PLUS() {			// Nonterminal: PLUS
		    return TreeNT(
		        (int) EQLPeg.PLUS,
		        delegate {
		            return
		                Char('+')
		            ;
		        }
		    );
		}
		public  bool MINUS() {			// Nonterminal: MINUS
		    return TreeNT(
		        (int) EQLPeg.MINUS,
		        delegate {
		            return
		                Char('-')
		            ;
		        }
		    );
		}
		public  bool DIVIDE() {			// Nonterminal: DIVIDE
		    return TreeNT(
		        (int) EQLPeg.DIVIDE,
		        delegate {
		            return
		                Char('/')
		            ;
		        }
		    );
		}
		public  bool MULTIPLY() {			// Nonterminal: MULTIPLY
		    return TreeNT(
		        (int) EQLPeg.MULTIPLY,
		        delegate {
		            return
		                Char('*')
		            ;
		        }
		    );
		}
		public  bool LPAREN() {			// Nonterminal: LPAREN
		    return TreeNT(
		        (int) EQLPeg.LPAREN,
		        delegate {
		            return
		                Char('(')
		            ;
		        }
		    );
		}
		public  bool RPAREN() {			// Nonterminal: RPAREN
		    return TreeNT(
		        (int) EQLPeg.RPAREN,
		        delegate {
		            return
		                Char(')')
		            ;
		        }
		    );
		}
		public  bool QUOTE() {			// Nonterminal: QUOTE
		    return TreeNT(
		        (int) EQLPeg.QUOTE,
		        delegate {
		            return
		                Char('\"')
		            ;
		        }
		    );
		}
		public  bool TERNARYOP() {			// Nonterminal: TERNARYOP
		    return TreeNT(
		        (int) EQLPeg.TERNARYOP,
		        delegate {
		            return
		                Char('?')
		            ;
		        }
		    );
		}
		public  bool COLON() {			// Nonterminal: COLON
		    return TreeNT(
		        (int) EQLPeg.COLON,
		        delegate {
		            return
		                Char(':')
		            ;
		        }
		    );
		}
		public  bool SEMI() {			// Nonterminal: SEMI
		    return TreeNT(
		        (int) EQLPeg.SEMI,
		        delegate {
		            return
		                Char(';')
		            ;
		        }
		    );
		}
		public  bool STRING_CONTENT() {			// Nonterminal: STRING_CONTENT
		    return TreeNT(
		        (int) EQLPeg.STRING_CONTENT,
		        delegate {
		            return
		             OptRepeat(delegate {
		                    return In(' ', '!', '#', '\uffff');
		                })
		            ;
		        }
		    );
		}
		/// <summary>
		/// Unlike LiteralExpression, takes both quotes and the content as a single node and skips
		/// no whitespace after the opening quote.
		/// </summary>
		public  bool STRING_LITERAL() {			// Nonterminal: STRING_LITERAL
		    return TreeNT(
		        (int) EQLPeg.STRING_LITERAL,
		        delegate {
		            return And(delegate {
		                return QUOTE() &&
		                     OptRepeat(delegate {
		                        return In(' ', '!', '#', '\uffff');
		                    }) &&
		                    QUOTE()
		                    ;
		            });
		        }
		    );
		}

		/// <summary>
		/// Succeeds only when no character is left, since Any would match one; otherwise Fatal
		/// reports the leftover text. In Form, S has already eaten trailing whitespace, but a
		/// trailing comment counts as leftover because S skips no comments.
		/// </summary>
		public  bool expect_file_end() {			// Nonterminal: expect_file_end
		    return Not(delegate () {
		        return Any();
		    }) || Fatal("Non-valid data before end of file.");
		}
		/// <summary>
		/// Zero or more spaces, line breaks, tabs or vertical tabs, so it can follow any token
		/// without making whitespace required.
		/// </summary>
		public  bool S() {			// Nonterminal: S
		    return OptRepeat(delegate {
		        return OneOf(" \n\r\t\u000B");
		    });
		}
		/// <summary>
		/// Unlike S, needs exactly one whitespace character.
		/// </summary>
		public  bool SM() {			// Nonterminal: SM
		    return OneOf(" \n\r\t\u000B");
		}
		/// <summary>
		/// Skips any mix of block comments, line comments and whitespace, trying a block comment
		/// first.
		/// </summary>
		public  bool SC() {			// Nonterminal: SC
		    return OptRepeat(delegate {
		        return c_comment() || l_comment() || S();
		    });
		}

		/// <summary>
		/// Matches // up to and including one \n or \r, so for \r\n only the \r is taken. A line
		/// comment on the last line with no line break after it does not match.
		/// </summary>
		public  bool l_comment() {			// Nonterminal: l_comment
		    return And(delegate {
		        if (Char('/', '/') &&
		            OptRepeat(delegate {
		                return And(delegate {
		                    return Not(delegate {
		                        return OneOf("\n\r");
		                    }) && Any();
		                });
		            }) &&
		            OneOf("\n\r")
		            ) {
		            return true;
		        }
		        return false;
		    });
		}

		public  bool c_comment() {			// Nonterminal: c_comment
		    return And(delegate {
		        return
		            Char('/', '*') &&
		            (And(delegate {
		                return OptRepeat(delegate {
		                    return And(delegate {
		                        return Not(delegate {
		                            return Char('*', '/');
		                        }) && Any();
		                    });
		                }) && Char('*', '/');
		            }) || Fatal("multi-line comment not closed before end of file. Expecting */.")) ;
		    });
		}

    }
}
