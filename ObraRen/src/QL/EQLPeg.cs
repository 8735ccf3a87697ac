/*
 * Numbers the rules of the form grammar for QLPeg, which passes each value to TreeNT and turns it
 * back into a name in GetRuleNameFromId. Values go up in steps of ten, so a number in between,
 * such as 15, has no member: its ToString gives "15", and GetRuleNameFromId then falls back to the
 * base class. Whitespace, comment and end-of-input rules start at 20000, and QLPeg never passes
 * those to TreeNT.
 */
using Evvidor.Onion;
using Evvidor.Onion.Parsing;
namespace ObraRen.QL {
	internal enum EQLPeg { // Nonterminal enums
        Form = 0,
        BlockItem = 10,
        Question = 20,
        IfClause = 30,
        FORM = 40,
        LPARAM = 50,
        RPARAM = 60,
        LBRACKET = 70,
        RBRACKET = 80,
        IF = 90,
        ExpressionMain = 100,
        Expression = 110,
        TernaryExpression = 120,
        Expression2 = 130,
        UnaryExpression = 140,
        BinaryExpression = 150,
        BasicExpression = 160,
        ParentesisExpression = 170,
        NumberExpression = 180,
        LiteralExpression = 190,
        BooleanLiteralExpression = 200,
        Term = 210,
        UnaryOperator = 220,
        Operator = 230,
        Number = 240,
        ID = 250,
        GT = 260,
        LT = 270,
        GTE = 280,
        LTE = 290,
        EQ = 300,
        NEQ = 310,
        NOT = 320,
        BOOL_KEYWORD = 330,
        TRUE = 340,
        FALSE = 350,
        PLUS = 360,
        MINUS = 370,
        DIVIDE = 380,
        MULTIPLY = 390,
        LPAREN = 400,
        RPAREN = 410,
        QUOTE = 420,
        TERNARYOP = 430,
        COLON = 440,
        SEMI = 450,
        STRING_CONTENT = 460,
        STRING_LITERAL = 470,
        expect_file_end = 20000,
        S = 20010,
        SM = 20020,
        SC = 20030,
        l_comment = 20040,
        c_comment = 20050
    }
}
