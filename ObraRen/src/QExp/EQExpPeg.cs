/*
 * Assigns a numeric id to each rule of an expression grammar, from ExpressionMain down to the
 * single-character tokens, in steps of ten. Whitespace, comment and end-of-input rules sit apart,
 * from 20000 up. The names match the expression part of EQLPeg, but the numbering starts at 0
 * here, so ExpressionMain is 0 here and 100 there.
 */
using Evvidor.Onion;
using Evvidor.Onion.Parsing;
namespace ObraRen.QExp {
	internal enum EQExpPeg { // Nonterminal enums
        ExpressionMain = 0,
        Expression = 10,
        TernaryExpression = 20,
        Expression2 = 30,
        UnaryExpression = 40,
        BinaryExpression = 50,
        BasicExpression = 60,
        ParentesisExpression = 70,
        NumberExpression = 80,
        LiteralExpression = 90,
        BooleanLiteralExpression = 100,
        Term = 110,
        UnaryOperator = 120,
        Operator = 130,
        Number = 140,
        ID = 150,
        GT = 160,
        LT = 170,
        GTE = 180,
        LTE = 190,
        EQ = 200,
        NEQ = 210,
        NOT = 220,
        BOOL_KEYWORD = 230,
        TRUE = 240,
        FALSE = 250,
        PLUS = 260,
        MINUS = 270,
        DIVIDE = 280,
        MULTIPLY = 290,
        LPAREN = 300,
        RPAREN = 310,
        QUOTE = 320,
        TERNARYOP = 330,
        COLON = 340,
        SEMI = 350,
        STRING_CONTENT = 360,
        STRING_LITERAL = 370,
        expect_file_end = 20000,
        S = 20010,
        SM = 20020,
        SC = 20030,
        l_comment = 20040,
        c_comment = 20050
    }
}
