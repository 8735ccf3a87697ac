/*
 * Numbers the rules of a style grammar, FormStyle through SECTION, followed by the expression
 * rules and then the form rules, all in one enum in steps of ten, with whitespace, comment and
 * end-of-input rules from 20000. A name here has a different value than in EQLPeg or EQExpPeg:
 * Form is 0 in EQLPeg but 460 here, and ExpressionMain is 100 there but 80 here. An id can
 * therefore only be read back against the enum it came from.
 */
using Evvidor.Onion;
using Evvidor.Onion.Parsing;
namespace ObraRen.QLS {
	internal enum EQLSPeg { // Nonterminal enums
        FormStyle = 0,
        Style = 10,
        StyleDef = 20,
        QuestionStyle = 30,
        StyleProperty = 40,
        SectionStyle = 50,
        STYLE = 60,
        SECTION = 70,
        ExpressionMain = 80,
        Expression = 90,
        TernaryExpression = 100,
        Expression2 = 110,
        UnaryExpression = 120,
        BinaryExpression = 130,
        BasicExpression = 140,
        ParentesisExpression = 150,
        NumberExpression = 160,
        LiteralExpression = 170,
        BooleanLiteralExpression = 180,
        Term = 190,
        UnaryOperator = 200,
        Operator = 210,
        Number = 220,
        ID = 230,
        GT = 240,
        LT = 250,
        GTE = 260,
        LTE = 270,
        EQ = 280,
        NEQ = 290,
        NOT = 300,
        BOOL_KEYWORD = 310,
        TRUE = 320,
        FALSE = 330,
        PLUS = 340,
        MINUS = 350,
        DIVIDE = 360,
        MULTIPLY = 370,
        LPAREN = 380,
        RPAREN = 390,
        QUOTE = 400,
        TERNARYOP = 410,
        COLON = 420,
        SEMI = 430,
        STRING_CONTENT = 440,
        STRING_LITERAL = 450,
        Form = 460,
        BlockItem = 470,
        Question = 480,
        IfClause = 490,
        FORM = 500,
        LPARAM = 510,
        RPARAM = 520,
        LBRACKET = 530,
        RBRACKET = 540,
        IF = 550,
        expect_file_end = 20000,
        S = 20010,
        SM = 20020,
        SC = 20030,
        l_comment = 20040,
        c_comment = 20050
    }
}
