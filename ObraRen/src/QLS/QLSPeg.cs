using System;
using System.IO;
using Evvidor.Onion.Parsing;
using Evvidor.Onion.Validation;
using INT = System.Int32;
using UINT = System.UInt32;
using LONG = System.Int64;
using ULONG = System.UInt64;
using BYTE = System.Byte;
using CHAR = System.Char;
using BOOL = System.Boolean;
using INTPTR = System.IntPtr;
using DWORD = System.Int64;
// The following values have been defined in
// grammar source file QLSPeg.peg
//
// DOT NOT EDIT THIS FILE MANUALLY! RERUN PegDotNet4 ON QLSPeg.peg TO CONSTRUCT IT

namespace ObraRen.QLS {
/// <summary>
/// This class defines the Peg parser for
/// QLSPeg.
/// <para>Grammar comments:</para>
/// </summary>
internal class QLSPeg : PegCharParser {

/// <summary>
/// encodingClass determines the type of string decoding on input. 
/// <para><see cref="EncodingClass"/> <see cref="Evvidor.Onion.Parsing.PegBaseParser.HowEncoded"/> <see cref="PegBaseParser.decodeStringBytes(byte[], uint, uint, String)"/></para>
/// </summary>
public static EncodingClass encodingClass = EncodingClass.unicode;
/// <summary>
/// unicodeDetection specifies if and how "Unicode Byte Order Marks" will be evaluated. 
/// </summary>
public static UnicodeDetection unicodeDetection = UnicodeDetection.FirstCharIsAscii;

/// <summary>
/// A C# Empty constructor for class QLSPeg.
/// </summary>
public QLSPeg() {
}

/// <summary>
/// A C# constructor that accepts a string for class QLSPeg.
/// </summary>
public QLSPeg(string src, TextWriter FerrOut)
: base(src, FerrOut) {
}
/// <summary>
/// Returns the rules names for nodes in the parse tree.
/// </summary>
public override string GetRuleNameFromId(int id) {
    try {
        // Casting an int to an enum never throws, even when the value is undefined.
        EQLSPeg enumId = (EQLSPeg)id;
        // For a value the enum does not define, ToString yields the digits, for example "9999".
        // The TryParse below catches that case and falls back to the base name.
        string name = enumId.ToString();
        int result;
        if(Int32.TryParse(name, out result)) { return base.GetRuleNameFromId(id); }
        return name;
    }
    catch(System.Exception) { return base.GetRuleNameFromId(id); }
}

/// <summary>
/// Get the various property configuration values for class QLSPeg.
/// <para>encodingClass determines the type of string decoding on input. <see cref="EncodingClass"/> <see cref="Evvidor.Onion.Parsing.PegBaseParser.HowEncoded"/> <see cref="PegBaseParser.decodeStringBytes(byte[], uint, uint, String)"/></para>
/// <para>unicodeDetection specifies if and how "Unicode Byte Order Marks" will be evaluated. </para>
/// </summary>
/// <param name="encoding"> Encoding is output here. </param>
/// <param name="detection"> Unicode detection value is output here. </param>
public override void GetProperties(
out EncodingClass encoding, out UnicodeDetection detection)
{
    // Returns the static settings, so changing encodingClass or unicodeDetection affects every
    // instance of this parser.
    encoding = encodingClass;
    detection = unicodeDetection;
}

//-----------------------------------------
// Start of Rule definitions...

/// <summary>
/// [Rule 0] FormStyle = &lt;S&gt; Form &lt;S&gt; Style? expect_file_end $
/// </summary>
public bool FormStyle()
{
    // Entry rule. The whitespace-wrapped form must come first and the style block is optional.
    // expect_file_end then turns any leftover text into a fatal error, so input is never partly
    // accepted.
    return TreeNT((int)EQLSPeg.FormStyle, () =>
        And(() => S() && And(() => Form() && S() && Option(() => And(() => Style() && S())) && expect_file_end())) || Fatal("Invalid syntax."));
}

/// <summary>
/// [Rule 10] Style = STYLE &lt;S&gt; ID &lt;S&gt; (QUOTE &lt;S&gt; STRING_CONTENT &lt;S&gt; QUOTE &lt;S&gt;)? LBRACKET &lt;S&gt; (StyleDef &lt;S&gt;)* RBRACKET &lt;S&gt; $
/// </summary>
public bool Style()
{
    // The keyword is optional-free but everything after it is fatal if missing. Once "style" is
    // read, a bad name or bracket stops the parse instead of backtracking. The quoted title is
    // optional, and only its closing quote is enforced.
    return TreeNT((int)EQLSPeg.Style, () =>
        And(() => STYLE() && S() && (ID() || Fatal("<<ID>> expected.")) && S() && Option(() => And(() => (QUOTE() && S() && STRING_CONTENT() && S() && (QUOTE() || Fatal("<<QUOTE>> expected.")) && S()))) && (LBRACKET() || Fatal("<<LBRACKET>> expected.")) && S() && OptRepeat(() => And(() => StyleDef() && S())) && (RBRACKET() || Fatal("<<RBRACKET>> expected.")) && S()));
}

/// <summary>
/// [Rule 20] StyleDef = SectionStyle &lt;S&gt; @ | QuestionStyle &lt;S&gt; @
/// </summary>
public bool StyleDef()
{
    // SectionStyle is tried first because the keyword "section" also matches ID. With the order
    // reversed, a section would be read as a question style named "section".
    return TreeNT((int)EQLSPeg.StyleDef, () =>
        And(() => SectionStyle() && S()) || And(() => QuestionStyle() && S()));
}

/// <summary>
/// [Rule 30] QuestionStyle = ID &lt;S&gt; COLON &lt;S&gt; (LBRACKET &lt;S&gt; (StyleProperty &lt;S&gt;)* RBRACKET &lt;S&gt;)?
/// </summary>
public bool QuestionStyle()
{
    // The bracketed property list is optional, so "name:" alone is a complete question style. The
    // colon after the name is fatal if absent.
    return TreeNT((int)EQLSPeg.QuestionStyle, () =>
        And(() => ID() && S() && (COLON() || Fatal("<<COLON>> expected.")) && S() && Option(() => And(() => (LBRACKET() && S() && OptRepeat(() => And(() => StyleProperty() && S())) && (RBRACKET() || Fatal("<<RBRACKET>> expected.")) && S())))));
}

/// <summary>
/// [Rule 40] StyleProperty = ID &lt;S&gt; COLON &lt;S&gt; Expression &lt;S&gt; SEMI &lt;S&gt;
/// </summary>
public bool StyleProperty()
{
    // Every property must end with a semicolon, for example "width: 100;". A missing value or
    // semicolon raises a fatal error rather than ending the list.
    return TreeNT((int)EQLSPeg.StyleProperty, () =>
        And(() => ID() && S() && (COLON() || Fatal("<<COLON>> expected.")) && S() && (Expression() || Fatal("<<Expression>> expected.")) && S() && (SEMI() || Fatal("<<SEMI>> expected.")) && S()));
}

/// <summary>
/// [Rule 50] SectionStyle = SECTION &lt;S&gt; ID &lt;S&gt; QUOTE &lt;S&gt; STRING_CONTENT &lt;S&gt; QUOTE &lt;S&gt; LBRACKET &lt;S&gt; (StyleDef &lt;S&gt;)* RBRACKET &lt;S&gt; @
/// </summary>
public bool SectionStyle()
{
    // Unlike Style, the quoted title of a section is required. Sections nest, because the body
    // repeats StyleDef, which may itself be a SectionStyle.
    return TreeNT((int)EQLSPeg.SectionStyle, () =>
        And(() => SECTION() && S() && (ID() || Fatal("<<ID>> expected.")) && S() && (QUOTE() || Fatal("<<QUOTE>> expected.")) && S() && STRING_CONTENT() && S() && (QUOTE() || Fatal("<<QUOTE>> expected.")) && S() && (LBRACKET() || Fatal("<<LBRACKET>> expected.")) && S() && OptRepeat(() => And(() => StyleDef() && S())) && (RBRACKET() || Fatal("<<RBRACKET>> expected.")) && S()));
}

/// <summary>
/// [Rule 60] STYLE [style] :^ STYLE &lt;S&gt; @
/// </summary>
public bool STYLE()
{
    return TreeNT((int)EQLSPeg.STYLE, () =>
        Char('s','t','y','l','e'));
}

/// <summary>
/// [Rule 70] SECTION [style] :^ SECTION &lt;S&gt; @
/// </summary>
public bool SECTION()
{
    // The keyword must not go on as a name, so "sections: { ... }" styles a question.
    return TreeNT((int)EQLSPeg.SECTION, () =>
        Char('s','e','c','t','i','o','n') && Not(() => In('A','Z','a','z','0','9') || OneOf("_")));
}

/// <summary>
/// [Rule 80] ExpressionMain = Expression &lt;S&gt; $
/// </summary>
public bool ExpressionMain()
{
    return TreeNT((int)EQLSPeg.ExpressionMain, () =>
        And(() => Expression() && S()));
}

/// <summary>
/// [Rule 90] Expression = TernaryExpression &lt;S&gt; @ | Expression2 &lt;S&gt; @
/// </summary>
public bool Expression()
{
    // Ordered choice: the ternary form is tried first. If Expression2 came first, "a ? b : c"
    // would match only "a", and the rest would be left unparsed.
    return TreeNT((int)EQLSPeg.Expression, () =>
        And(() => TernaryExpression() && S()) || And(() => Expression2() && S()));
}

/// <summary>
/// [Rule 100] TernaryExpression = Expression2 &lt;S&gt; TERNARYOP &lt;S&gt; Expression &lt;S&gt; COLON &lt;S&gt; Expression &lt;S&gt;
/// </summary>
public bool TernaryExpression()
{
    // The operands of ?: are full Expressions, so nested conditionals group to the right. For
    // example, "a ? b : c ? d : e" reads as a ? b : (c ? d : e).
    return TreeNT((int)EQLSPeg.TernaryExpression, () =>
        And(() => Expression2() && S() && TERNARYOP() && S() && Expression() && S() && COLON() && S() && Expression() && S()));
}

/// <summary>
/// [Rule 110] Expression2 = UnaryExpression &lt;S&gt; @ | BinaryExpression &lt;S&gt; @ | BasicExpression &lt;S&gt; @
/// </summary>
public bool Expression2()
{
    // UnaryExpression is tried first. Its operand is a whole Expression, so "-a + b" is read as
    // -(a + b).
    return TreeNT((int)EQLSPeg.Expression2, () =>
        And(() => UnaryExpression() && S()) || And(() => BinaryExpression() && S()) || And(() => BasicExpression() && S()));
}

/// <summary>
/// [Rule 120] UnaryExpression = UnaryOperator &lt;S&gt; Expression &lt;S&gt;
/// </summary>
public bool UnaryExpression()
{
    return TreeNT((int)EQLSPeg.UnaryExpression, () =>
        And(() => UnaryOperator() && S() && Expression() && S()));
}

/// <summary>
/// [Rule 130] BinaryExpression = BasicExpression &lt;S&gt; Operator &lt;S&gt; Expression &lt;S&gt;
/// </summary>
public bool BinaryExpression()
{
    // The right operand recurses into Expression with no precedence levels. "a - b - c" groups as
    // a - (b - c), and "a * b + c" as a * (b + c).
    return TreeNT((int)EQLSPeg.BinaryExpression, () =>
        And(() => BasicExpression() && S() && Operator() && S() && Expression() && S()));
}

/// <summary>
/// [Rule 140] BasicExpression = ParentesisExpression &lt;S&gt; @ | BooleanLiteralExpression &lt;S&gt; @ | LiteralExpression &lt;S&gt; @ | Term &lt;S&gt; @ | NumberExpression &lt;S&gt; @
/// </summary>
public bool BasicExpression()
{
    // BooleanLiteralExpression precedes Term because "true" and "false" also match ID. Order among
    // these alternatives decides which node type a word becomes.
    return TreeNT((int)EQLSPeg.BasicExpression, () =>
        And(() => ParentesisExpression() && S()) || And(() => BooleanLiteralExpression() && S()) || And(() => LiteralExpression() && S()) || And(() => Term() && S()) || And(() => NumberExpression() && S()));
}

/// <summary>
/// [Rule 150] ParentesisExpression = LPAREN &lt;S&gt; Expression &lt;S&gt; RPAREN &lt;S&gt;
/// </summary>
public bool ParentesisExpression()
{
    return TreeNT((int)EQLSPeg.ParentesisExpression, () =>
        And(() => LPAREN() && S() && Expression() && S() && (RPAREN() || Fatal("<<RPAREN>> expected.")) && S()));
}

/// <summary>
/// [Rule 160] NumberExpression = Number &lt;S&gt; @
/// </summary>
public bool NumberExpression()
{
    return TreeNT((int)EQLSPeg.NumberExpression, () =>
        And(() => Number() && S()));
}

/// <summary>
/// [Rule 170] LiteralExpression = QUOTE &lt;S&gt; STRING_CONTENT &lt;S&gt; QUOTE &lt;S&gt;
/// </summary>
public bool LiteralExpression()
{
    return TreeNT((int)EQLSPeg.LiteralExpression, () =>
        And(() => QUOTE() && S() && STRING_CONTENT() && S() && (QUOTE() || Fatal("<<QUOTE>> expected.")) && S()));
}

/// <summary>
/// [Rule 180] BooleanLiteralExpression = BOOL_KEYWORD &lt;S&gt;
/// </summary>
public bool BooleanLiteralExpression()
{
    return TreeNT((int)EQLSPeg.BooleanLiteralExpression, () =>
        And(() => BOOL_KEYWORD() && S()));
}

/// <summary>
/// [Rule 190] Term = ID &lt;S&gt;
/// </summary>
public bool Term()
{
    return TreeNT((int)EQLSPeg.Term, () =>
        And(() => ID() && S()));
}

/// <summary>
/// [Rule 200] UnaryOperator = MINUS | NOT
/// </summary>
public bool UnaryOperator()
{
    return TreeNT((int)EQLSPeg.UnaryOperator, () =>
        (MINUS() || NOT()));
}

/// <summary>
/// [Rule 210] Operator = PLUS | MINUS | DIVIDE | MULTIPLY | GTE | LTE | GT | LT | EQ | NEQ
/// </summary>
public bool Operator()
{
    return TreeNT((int)EQLSPeg.Operator, () =>
        (PLUS() || MINUS() || DIVIDE() || MULTIPLY() || GTE() || LTE() || GT() || LT() || EQ() || NEQ()));
}

/// <summary>
/// [Rule 220] Number = '0' - '9'+
/// </summary>
public bool Number()
{
    // Only unsigned whole numbers, with at least one digit. A negative value comes from
    // UnaryOperator MINUS.
    return TreeNT((int)EQLSPeg.Number, () =>
        PlusRepeat(() => In('0','9')));
}

/// <summary>
/// [Rule 230] ID [id] = [A-Za-z_] [A-Za-z0-9_]* @
/// </summary>
public bool ID()
{
    // The first character must be a letter or underscore, and digits are allowed only after it.
    // For example, "_a1" matches but "1a" does not.
    return TreeNT((int)EQLSPeg.ID, () =>
        And(() => (In('A','Z','a','z') || OneOf("_")) && OptRepeat(() => In('A','Z','a','z','0','9') || OneOf("_"))));
}

/// <summary>
/// [Rule 240] GT = '&gt;' @
/// </summary>
public bool GT()
{
    return TreeNT((int)EQLSPeg.GT, () =>
        Char('>'));
}

/// <summary>
/// [Rule 250] LT = '&lt;' @
/// </summary>
public bool LT()
{
    return TreeNT((int)EQLSPeg.LT, () =>
        Char('<'));
}

/// <summary>
/// [Rule 260] GTE = '&gt;=' @
/// </summary>
public bool GTE()
{
    return TreeNT((int)EQLSPeg.GTE, () =>
        Char('>','='));
}

/// <summary>
/// [Rule 270] LTE = '&lt;=' @
/// </summary>
public bool LTE()
{
    return TreeNT((int)EQLSPeg.LTE, () =>
        Char('<','='));
}

/// <summary>
/// [Rule 280] EQ = '==' @
/// </summary>
public bool EQ()
{
    return TreeNT((int)EQLSPeg.EQ, () =>
        Char('=','='));
}

/// <summary>
/// [Rule 290] NEQ = '!=' @
/// </summary>
public bool NEQ()
{
    return TreeNT((int)EQLSPeg.NEQ, () =>
        Char('!','='));
}

/// <summary>
/// [Rule 300] NOT = '!' @
/// </summary>
public bool NOT()
{
    return TreeNT((int)EQLSPeg.NOT, () =>
        Char('!'));
}

/// <summary>
/// [Rule 310] BOOL_KEYWORD = TRUE | FALSE
/// </summary>
public bool BOOL_KEYWORD()
{
    // The keyword must not go on as a name, so "trueValue" is read as a Term.
    return TreeNT((int)EQLSPeg.BOOL_KEYWORD, () =>
        (TRUE() || FALSE()) && Not(() => In('A','Z','a','z','0','9') || OneOf("_")));
}

/// <summary>
/// [Rule 320] TRUE [true] = 'true' @
/// </summary>
public bool TRUE()
{
    return TreeNT((int)EQLSPeg.TRUE, () =>
        Char('t','r','u','e'));
}

/// <summary>
/// [Rule 330] FALSE [false] = 'false' @
/// </summary>
public bool FALSE()
{
    return TreeNT((int)EQLSPeg.FALSE, () =>
        Char('f','a','l','s','e'));
}

/// <summary>
/// [Rule 340] PLUS = '+' @
/// </summary>
public bool PLUS()
{
    return TreeNT((int)EQLSPeg.PLUS, () =>
        Char('+'));
}

/// <summary>
/// [Rule 350] MINUS = '-' @
/// </summary>
public bool MINUS()
{
    return TreeNT((int)EQLSPeg.MINUS, () =>
        Char('-'));
}

/// <summary>
/// [Rule 360] DIVIDE = '/' @
/// </summary>
public bool DIVIDE()
{
    return TreeNT((int)EQLSPeg.DIVIDE, () =>
        Char('/'));
}

/// <summary>
/// [Rule 370] MULTIPLY = '*' @
/// </summary>
public bool MULTIPLY()
{
    return TreeNT((int)EQLSPeg.MULTIPLY, () =>
        Char('*'));
}

/// <summary>
/// [Rule 380] LPAREN = '(' @
/// </summary>
public bool LPAREN()
{
    return TreeNT((int)EQLSPeg.LPAREN, () =>
        Char('('));
}

/// <summary>
/// [Rule 390] RPAREN = ')' @
/// </summary>
public bool RPAREN()
{
    return TreeNT((int)EQLSPeg.RPAREN, () =>
        Char(')'));
}

/// <summary>
/// [Rule 400] QUOTE = '"' @
/// </summary>
public bool QUOTE()
{
    return TreeNT((int)EQLSPeg.QUOTE, () =>
        Char('"'));
}

/// <summary>
/// [Rule 410] TERNARYOP = '?' @
/// </summary>
public bool TERNARYOP()
{
    return TreeNT((int)EQLSPeg.TERNARYOP, () =>
        Char('?'));
}

/// <summary>
/// [Rule 420] COLON = ':' @
/// </summary>
public bool COLON()
{
    return TreeNT((int)EQLSPeg.COLON, () =>
        Char(':'));
}

/// <summary>
/// [Rule 430] SEMI = ';' @
/// </summary>
public bool SEMI()
{
    return TreeNT((int)EQLSPeg.SEMI, () =>
        Char(';'));
}

/// <summary>
/// [Rule 440] STRING_CONTENT = (#x20 - #x21 | #x23 - #xFFFF)*
/// </summary>
public bool STRING_CONTENT()
{
    // Accepts any character from space upward except the double quote (0x22), so a string cannot
    // contain a quote. Tabs and newlines are not allowed either. The content may be empty.
    return TreeNT((int)EQLSPeg.STRING_CONTENT, () =>
        OptRepeat(() => In(' ','!','#','\uffff')));
}

/// <summary>
/// [Rule 450] STRING_LITERAL = QUOTE (#x20 - #x21 | #x23 - #xFFFF)* QUOTE
/// </summary>
public bool STRING_LITERAL()
{
    return TreeNT((int)EQLSPeg.STRING_LITERAL, () =>
        And(() => QUOTE() && OptRepeat(() => In(' ','!','#','\uffff')) && QUOTE()));
}

/// <summary>
/// [Rule 460] Form = FORM &lt;S&gt; ID &lt;S&gt; LBRACKET &lt;S&gt; (BlockItem &lt;S&gt;)* RBRACKET &lt;S&gt; $
/// </summary>
public bool Form()
{
    return TreeNT((int)EQLSPeg.Form, () =>
        And(() => FORM() && S() && (ID() || Fatal("<<ID>> expected.")) && S() && (LBRACKET() || Fatal("<<LBRACKET>> expected.")) && S() && OptRepeat(() => And(() => BlockItem() && S())) && (RBRACKET() || Fatal("<<RBRACKET>> expected.")) && S()));
}

/// <summary>
/// [Rule 470] BlockItem = IfClause &lt;S&gt; @ | Question &lt;S&gt; @
/// </summary>
public bool BlockItem()
{
    return TreeNT((int)EQLSPeg.BlockItem, () =>
        And(() => IfClause() && S()) || And(() => Question() && S()));
}

/// <summary>
/// [Rule 480] Question = ID &lt;S&gt; COLON &lt;S&gt; QUOTE &lt;S&gt; STRING_CONTENT &lt;S&gt; QUOTE &lt;S&gt; ID &lt;S&gt; (LPARAM &lt;S&gt; Expression &lt;S&gt; RPARAM &lt;S&gt;)?
/// </summary>
public bool Question()
{
    // The question name is not guarded by Fatal, so a failed match lets BlockItem and Form try
    // other alternatives. After the colon, the label quotes and the type ID are enforced. The
    // parenthesised expression is optional.
    return TreeNT((int)EQLSPeg.Question, () =>
        And(() => ID() && S() && COLON() && S() && (QUOTE() || Fatal("<<QUOTE>> expected.")) && S() && STRING_CONTENT() && S() && (QUOTE() || Fatal("<<QUOTE>> expected.")) && S() && (ID() || Fatal("<<ID>> expected.")) && S() && Option(() => And(() => (LPARAM() && S() && Expression() && S() && (RPARAM() || Fatal("<<RPARAM>> expected.")) && S())))));
}

/// <summary>
/// [Rule 490] IfClause = IF &lt;S&gt; LPARAM &lt;S&gt; Expression &lt;S&gt; RPARAM &lt;S&gt; LBRACKET &lt;S&gt; (BlockItem &lt;S&gt;)* RBRACKET &lt;S&gt;
/// </summary>
public bool IfClause()
{
    // IfClause is tried before Question in BlockItem because "if" also matches ID. After the
    // keyword, the parentheses and braces are fatal if missing.
    return TreeNT((int)EQLSPeg.IfClause, () =>
        And(() => IF() && S() && (LPARAM() || Fatal("<<LPARAM>> expected.")) && S() && Expression() && S() && (RPARAM() || Fatal("<<RPARAM>> expected.")) && S() && (LBRACKET() || Fatal("<<LBRACKET>> expected.")) && S() && OptRepeat(() => And(() => BlockItem() && S())) && (RBRACKET() || Fatal("<<RBRACKET>> expected.")) && S()));
}

/// <summary>
/// [Rule 500] FORM :^ FORM &lt;S&gt; @
/// </summary>
public bool FORM()
{
    return TreeNT((int)EQLSPeg.FORM, () =>
        Char('f','o','r','m'));
}

/// <summary>
/// [Rule 510] LPARAM :^ LPARAM &lt;S&gt; @
/// </summary>
public bool LPARAM()
{
    return TreeNT((int)EQLSPeg.LPARAM, () =>
        Char('('));
}

/// <summary>
/// [Rule 520] RPARAM :^ RPARAM &lt;S&gt; @
/// </summary>
public bool RPARAM()
{
    return TreeNT((int)EQLSPeg.RPARAM, () =>
        Char(')'));
}

/// <summary>
/// [Rule 530] LBRACKET :^ LBRACKET &lt;S&gt; @
/// </summary>
public bool LBRACKET()
{
    return TreeNT((int)EQLSPeg.LBRACKET, () =>
        Char('{'));
}

/// <summary>
/// [Rule 540] RBRACKET :^ RBRACKET &lt;S&gt; @
/// </summary>
public bool RBRACKET()
{
    return TreeNT((int)EQLSPeg.RBRACKET, () =>
        Char('}'));
}

/// <summary>
/// [Rule 550] IF :^ IF &lt;S&gt; @
/// </summary>
public bool IF()
{
    // The keyword must not go on as a name, so a question such as "iffy" is read as a question.
    return TreeNT((int)EQLSPeg.IF, () =>
        Char('i','f') && Not(() => In('A','Z','a','z','0','9') || OneOf("_")));
}

/// <summary>
/// [Rule 2000] expect_file_end :^ !.
/// </summary>
public bool expect_file_end()
{
    // Succeeds only when no character remains. Otherwise it raises a fatal error naming trailing
    // data.
    return Not(() => Any()) || Fatal("Non-valid data before end of file.");
}

/// <summary>
/// [Rule 2010] S :^ [ \n\r\t\v]*
/// </summary>
public bool S()
{
    return OptRepeat(() => OneOf(" \n\r\t\u000B"));
}

/// <summary>
/// [Rule 2020] SM :^ [ \n\r\t\v]
/// </summary>
public bool SM()
{
    return OneOf(" \n\r\t\u000B");
}

/// <summary>
/// [Rule 2030] SC = (c_comment | l_comment | S)*
/// </summary>
public bool SC()
{
    // Each alternative is tried in order, so comment forms win over plain whitespace.
    return OptRepeat(() => c_comment() || l_comment() || S());
}

/// <summary>
/// [Rule 2040] l_comment = '//' (!(&quot;\r&quot; | &quot;\n&quot;) .)* (&quot;\r&quot; | &quot;\n&quot;) @
/// </summary>
public bool l_comment()
{
    // A line comment must end with CR or LF. A comment on the last line with no newline does not
    // match.
    return And(() => Char('/', '/') && OptRepeat(() => And(() => Not(() => OneOf("\n\r")) && Any())) && OneOf("\n\r"));
}

/// <summary>
/// [Rule 2050] c_comment = '/*' ((!'/*' .)* '/*' | Fatal(&quot;multi-line comment not closed before end of file. Expecting /*.&quot;))
/// </summary>
public bool c_comment()
{
    return And(() => Char('/', '*') && (And(() => OptRepeat(() => And(() => Not(() => Char('/', '*')) && Any())) && Char('/', '*')) || Fatal("multi-line comment not closed before end of file. Expecting /*.")));
}

} // end of parser class QLSPeg

} // end of namespace ObraRen.QLS
//eof
