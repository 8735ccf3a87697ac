/*
 * Turns the parse tree produced for a QL form into model elements, starting at BuildTree, which
 * switches on each node's id_ and hands the node to the builder for that rule. Rules with
 * structure (form, question, if clause and the expression kinds) create their model object, tie it
 * to the node with BuildSpan, read their text parts with BuildStringTrimmed and build their
 * sub-nodes by calling back into BuildTree. Wrapper rules such as BlockItem and Expression only
 * forward their first child to BuildTree, and single-token rules become Token objects through
 * BuildToken. Parts are found by searching siblings onward from the part found before, so the
 * order in which a builder looks for its parts follows their order under the rule node.
 */
using ObraRen.QExp;
using Evvidor.Onion;
using Evvidor.Onion.Parsing;
using System;
using System.Collections.Generic;

namespace ObraRen.QL.Parser
{
    public class QLAstBuilder : BaseAstBuilder
    {
        /// <summary>
        /// Each table holds a single entry that keys one rule's integer id to its EQLPeg value; the
        /// BlockItem tables are the ones handed to BuildAndCollect when a form's or a clause's
        /// blocks are gathered.
        /// </summary>
        static readonly Dictionary<int, object> DicFormName = new Dictionary<int, object> { {(int)EQLPeg.ID, EQLPeg.ID }};
        static readonly Dictionary<int, object> DicFormBi = new Dictionary<int, object> { {(int)EQLPeg.BlockItem, EQLPeg.BlockItem }};
        static readonly Dictionary<int, object> DicQuestionNa = new Dictionary<int, object> { {(int)EQLPeg.ID, EQLPeg.ID }};
        static readonly Dictionary<int, object> DicQuestionStr = new Dictionary<int, object> { {(int)EQLPeg.STRING_CONTENT, EQLPeg.STRING_CONTENT }};
        static readonly Dictionary<int, object> DicQuestionTy = new Dictionary<int, object> { {(int)EQLPeg.ID, EQLPeg.ID }};
        static readonly Dictionary<int, object> DicQuestionCalc = new Dictionary<int, object> { {(int)EQLPeg.Expression, EQLPeg.Expression }};
        static readonly Dictionary<int, object> DicIfClauseExp = new Dictionary<int, object> { {(int)EQLPeg.Expression, EQLPeg.Expression }};
        static readonly Dictionary<int, object> DicIfClauseBi = new Dictionary<int, object> { {(int)EQLPeg.BlockItem, EQLPeg.BlockItem }};
        static readonly Dictionary<int, object> DicTernaryExpressionCo = new Dictionary<int, object> { {(int)EQLPeg.Expression2, EQLPeg.Expression2 }};
        static readonly Dictionary<int, object> DicTernaryExpressionT = new Dictionary<int, object> { {(int)EQLPeg.Expression, EQLPeg.Expression }};
        static readonly Dictionary<int, object> DicTernaryExpressionF = new Dictionary<int, object> { {(int)EQLPeg.Expression, EQLPeg.Expression }};
        static readonly Dictionary<int, object> DicUnaryExpressionOp = new Dictionary<int, object> { {(int)EQLPeg.UnaryOperator, EQLPeg.UnaryOperator }};
        static readonly Dictionary<int, object> DicUnaryExpressionInner = new Dictionary<int, object> { {(int)EQLPeg.Expression, EQLPeg.Expression }};
        static readonly Dictionary<int, object> DicBinaryExpressionL = new Dictionary<int, object> { {(int)EQLPeg.BasicExpression, EQLPeg.BasicExpression }};
        static readonly Dictionary<int, object> DicBinaryExpressionOp = new Dictionary<int, object> { {(int)EQLPeg.Operator, EQLPeg.Operator }};
        static readonly Dictionary<int, object> DicBinaryExpressionR = new Dictionary<int, object> { {(int)EQLPeg.Expression, EQLPeg.Expression }};
        static readonly Dictionary<int, object> DicParentesisExpressionExp = new Dictionary<int, object> { {(int)EQLPeg.Expression, EQLPeg.Expression }};
        static readonly Dictionary<int, object> DicNumberExpressionNe = new Dictionary<int, object> { {(int)EQLPeg.Number, EQLPeg.Number }};
        static readonly Dictionary<int, object> DicLiteralExpressionStr = new Dictionary<int, object> { {(int)EQLPeg.STRING_CONTENT, EQLPeg.STRING_CONTENT }};
        static readonly Dictionary<int, object> DicBooleanLiteralExpressionVal = new Dictionary<int, object> { {(int)EQLPeg.BOOL_KEYWORD, EQLPeg.BOOL_KEYWORD }};
        static readonly Dictionary<int, object> DicTermId = new Dictionary<int, object> { {(int)EQLPeg.ID, EQLPeg.ID }};
        /// <summary>
        /// The file name and source text go straight to BaseAstBuilder; the builder adds no
        /// instance fields of its own.
        /// </summary>
        public QLAstBuilder(string filename, string sourceData) : base(filename, sourceData){}
        /// <summary>
        /// Entry point and recursion hub: every builder that needs a sub-element comes back here,
        /// so a form node reaches BuildForm, whose questions reach BuildQuestion, whose calculation
        /// comes back here as an Expression node. A null node throws ArgumentNullException, and an
        /// id that has no case throws InvalidEnumArgumentException naming the enum value, or the
        /// bare number if the id has no EQLPeg name.
        /// </summary>
        public override Evvidor.Onion.IModelElement BuildTree(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            switch ((EQLPeg)node.id_)
            {
                case EQLPeg.Form:
                    return BuildForm(node);
                case EQLPeg.BlockItem:
                    return BuildBlockItem(node);
                case EQLPeg.Question:
                    return BuildQuestion(node);
                case EQLPeg.IfClause:
                    return BuildIfClause(node);
                case EQLPeg.FORM:
                    return BuildFORM(node);
                case EQLPeg.LPARAM:
                    return BuildLPARAM(node);
                case EQLPeg.RPARAM:
                    return BuildRPARAM(node);
                case EQLPeg.LBRACKET:
                    return BuildLBRACKET(node);
                case EQLPeg.RBRACKET:
                    return BuildRBRACKET(node);
                case EQLPeg.IF:
                    return BuildIF(node);
                case EQLPeg.ExpressionMain:
                    return BuildExpressionMain(node);
                case EQLPeg.Expression:
                    return BuildExpression(node);
                case EQLPeg.TernaryExpression:
                    return BuildTernaryExpression(node);
                case EQLPeg.Expression2:
                    return BuildExpression2(node);
                case EQLPeg.UnaryExpression:
                    return BuildUnaryExpression(node);
                case EQLPeg.BinaryExpression:
                    return BuildBinaryExpression(node);
                case EQLPeg.BasicExpression:
                    return BuildBasicExpression(node);
                case EQLPeg.ParentesisExpression:
                    return BuildParentesisExpression(node);
                case EQLPeg.NumberExpression:
                    return BuildNumberExpression(node);
                case EQLPeg.LiteralExpression:
                    return BuildLiteralExpression(node);
                case EQLPeg.BooleanLiteralExpression:
                    return BuildBooleanLiteralExpression(node);
                case EQLPeg.Term:
                    return BuildTerm(node);
                case EQLPeg.UnaryOperator:
                    return BuildUnaryOperator(node);
                case EQLPeg.Operator:
                    return BuildOperator(node);
                case EQLPeg.Number:
                    return BuildNumber(node);
                case EQLPeg.ID:
                    return BuildID(node);
                case EQLPeg.GT:
                    return BuildGT(node);
                case EQLPeg.LT:
                    return BuildLT(node);
                case EQLPeg.GTE:
                    return BuildGTE(node);
                case EQLPeg.LTE:
                    return BuildLTE(node);
                case EQLPeg.EQ:
                    return BuildEQ(node);
                case EQLPeg.NEQ:
                    return BuildNEQ(node);
                case EQLPeg.NOT:
                    return BuildNOT(node);
                case EQLPeg.BOOL_KEYWORD:
                    return BuildBOOL_KEYWORD(node);
                case EQLPeg.TRUE:
                    return BuildTRUE(node);
                case EQLPeg.FALSE:
                    return BuildFALSE(node);
                case EQLPeg.PLUS:
                    return BuildPLUS(node);
                case EQLPeg.MINUS:
                    return BuildMINUS(node);
                case EQLPeg.DIVIDE:
                    return BuildDIVIDE(node);
                case EQLPeg.MULTIPLY:
                    return BuildMULTIPLY(node);
                case EQLPeg.LPAREN:
                    return BuildLPAREN(node);
                case EQLPeg.RPAREN:
                    return BuildRPAREN(node);
                case EQLPeg.QUOTE:
                    return BuildQUOTE(node);
                case EQLPeg.TERNARYOP:
                    return BuildTERNARYOP(node);
                case EQLPeg.COLON:
                    return BuildCOLON(node);
                case EQLPeg.SEMI:
                    return BuildSEMI(node);
                case EQLPeg.STRING_CONTENT:
                    return BuildSTRING_CONTENT(node);
                case EQLPeg.STRING_LITERAL:
                    return BuildSTRING_LITERAL(node);
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException("QLAstBuilder case missing: " + (EQLPeg)node.id_);
            }// switch
        }// BuildTree

        /// <summary>
        /// The form name is the first ID child, and the search for blocks starts from that name
        /// node, so only BlockItem siblings after the name are collected into result.Blocks.
        /// </summary>
        private Form BuildForm(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var fname = node.GetFirstChildOfType((int)EQLPeg.ID);
            var fbi = fname.FirstBrotherWithType((int)EQLPeg.BlockItem);
            var result = new Form();
            BuildSpan(result, node);
            result.Name = BuildStringTrimmed(fname);
            BuildAndCollect<Block>(result.Blocks, fbi, DicFormBi);
            return result;
        }
        /// <summary>
        /// A block item carries no data of its own; whatever its first child builds (a Question or
        /// a ClauseBlock, for instance) is returned unchanged.
        /// </summary>
        private IModelElement BuildBlockItem(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
        /// <summary>
        /// Reads four parts in sequence, each search starting from the part found before it.
        /// </summary>
        private Question BuildQuestion(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nName = node.GetFirstChildOfType((int)EQLPeg.ID);
            var nlabel = nName.FirstBrotherWithType((int)EQLPeg.STRING_CONTENT);
            // Searching from the label rather than from the rule node matters: the type is also an
            // ID, and a search from the start would return the name ID again.
            var ntype = nlabel.FirstBrotherWithType((int)EQLPeg.ID);
            var ncal = ntype.FirstBrotherWithType((int)EQLPeg.Expression);
            var result = new Question();
            BuildSpan(result, node);
            result.Name = BuildStringTrimmed(nName);
            result.Label = BuildStringTrimmed(nlabel);
            result.Type = BuildStringTrimmed(ntype);
            // The calculation is optional; when no Expression follows the type, Calculation is
            // left unset. With `as`, a built element that is not an Expression also leaves it null
            // instead of throwing.
            if (ncal != null && ncal.id_ == (int)EQLPeg.Expression){ result.Calculation = BuildTree(ncal) as ObraRen.QExp.Expression; }
            return result;
        }
        /// <summary>
        /// The condition is the first Expression child and the blocks start at the first BlockItem
        /// after it, so a condition's own sub-nodes are never mistaken for blocks.
        /// </summary>
        private ClauseBlock BuildIfClause(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nexp = node.GetFirstChildOfType((int)EQLPeg.Expression);
            var nbi = nexp.FirstBrotherWithType((int)EQLPeg.BlockItem);
            var result = new ClauseBlock();
            BuildSpan(result, node);
            result.Condition = BuildTree(nexp) as ObraRen.QExp.Expression;
            BuildAndCollect<Block>(result.Blocks, nbi, DicIfClauseBi);
            return result;
        }
        /// <summary>
        /// Keyword and punctuation rules map one to one onto Tokens through the base BuildToken;
        /// every terminal builder below repeats this shape, differing only in the rule that
        /// dispatches to it.
        /// </summary>
        private Token BuildFORM(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildLPARAM(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildRPARAM(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildLBRACKET(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildRBRACKET(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildIF(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        /// <summary>
        /// ExpressionMain, Expression, Expression2 and BasicExpression are wrappers: each returns
        /// what its first child builds, so the model never holds a node for them. A wrapper with no
        /// child reaches BuildTree with null and throws ArgumentNullException.
        /// </summary>
        private IModelElement BuildExpressionMain(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
        private IModelElement BuildExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
        /// <summary>
        /// The condition is an Expression2 child and the two branches are the next two Expression
        /// siblings; the false branch is searched from the true branch so the same node is not
        /// found twice. For a ? b : c, ncon is the node for a, nte the node for b and nfe the node
        /// for c.
        /// </summary>
        private TernaryExpression BuildTernaryExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var ncon = node.GetFirstChildOfType((int)EQLPeg.Expression2);
            var nte = ncon.FirstBrotherWithType((int)EQLPeg.Expression);
            var nfe = nte.FirstBrotherWithType((int)EQLPeg.Expression);
            var result = new TernaryExpression();
            BuildSpan(result, node);
            result.Condition = BuildTree(ncon) as ObraRen.QExp.Expression;
            result.PositiveExpression = BuildTree(nte) as ObraRen.QExp.Expression;
            result.NegativeExpression = BuildTree(nfe) as ObraRen.QExp.Expression;
            return result;
        }
        private IModelElement BuildExpression2(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
        /// <summary>
        /// The operator is stored as the trimmed text of the UnaryOperator node, not as a Token,
        /// and the operand is the first Expression after it.
        /// </summary>
        private UnaryExpression BuildUnaryExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nuop = node.GetFirstChildOfType((int)EQLPeg.UnaryOperator);
            var nin = nuop.FirstBrotherWithType((int)EQLPeg.Expression);
            var result = new UnaryExpression();
            BuildSpan(result, node);
            result.Operator = BuildStringTrimmed(nuop);
            result.InnerExpression = BuildTree(nin) as ObraRen.QExp.Expression;
            return result;
        }
        /// <summary>
        /// The left side can only be a BasicExpression while the right side is a full Expression,
        /// so a chain of operators continues in Right: for 1 - 2 - 3, Left holds 1 and Right holds
        /// the BinaryExpression for 2 - 3. Any precedence or associativity rule therefore has to
        /// come from this shape, since no reordering happens here.
        /// </summary>
        private BinaryExpression BuildBinaryExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nle = node.GetFirstChildOfType((int)EQLPeg.BasicExpression);
            var nop = nle.FirstBrotherWithType((int)EQLPeg.Operator);
            var nre = nop.FirstBrotherWithType((int)EQLPeg.Expression);
            var result = new BinaryExpression();
            BuildSpan(result, node);
            result.Left = BuildTree(nle) as ObraRen.QExp.Expression;
            result.Operator = BuildStringTrimmed(nop);
            result.Right = BuildTree(nre) as ObraRen.QExp.Expression;
            return result;
        }
        private IModelElement BuildBasicExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
        /// <summary>
        /// Parentheses are kept as their own node wrapping the inner expression rather than being
        /// dropped, so the model still records the grouping.
        /// </summary>
        private ParentesisExpression BuildParentesisExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nle = node.GetFirstChildOfType((int)EQLPeg.Expression);
            var result = new ParentesisExpression();
            BuildSpan(result, node);
            result.InnerExpression = BuildTree(nle) as ObraRen.QExp.Expression;
            return result;
        }
        /// <summary>
        /// Only the digit text is stored in StringValue; no conversion to a number happens at this
        /// stage, so an out-of-range value is not detected here.
        /// </summary>
        private NumericExpression BuildNumberExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var ncon = node.GetFirstChildOfType((int)EQLPeg.Number);
            var result = new NumericExpression();
            BuildSpan(result, node);
            result.StringValue = BuildStringTrimmed(ncon);
            return result;
        }
        /// <summary>
        /// The literal comes from the STRING_CONTENT child, whose character range in QLParser's
        /// table leaves out the double quote, so the quote marks are not part of Literal.
        /// </summary>
        private LiteralExpression BuildLiteralExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nstr = node.GetFirstChildOfType((int)EQLPeg.STRING_CONTENT);
            var result = new LiteralExpression();
            BuildSpan(result, node);
            result.Literal = BuildStringTrimmed(nstr);
            return result;
        }
        /// <summary>
        /// As with numbers, the keyword text is kept as a string and is not turned into a bool
        /// here.
        /// </summary>
        private BooleanLiteralExpression BuildBooleanLiteralExpression(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nval = node.GetFirstChildOfType((int)EQLPeg.BOOL_KEYWORD);
            var result = new BooleanLiteralExpression();
            BuildSpan(result, node);
            result.StringValue = BuildStringTrimmed(nval);
            return result;
        }
        /// <summary>
        /// A term stores only the identifier text; matching it to a question is not done by this
        /// builder.
        /// </summary>
        private TermExpression BuildTerm(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var nid = node.GetFirstChildOfType((int)EQLPeg.ID);
            var result = new TermExpression();
            BuildSpan(result, node);
            result.Identifier = BuildStringTrimmed(nid);
            return result;
        }
        /// <summary>
        /// These rules reach BuildToken only when BuildTree is called on them directly;
        /// BuildUnaryExpression and BuildBinaryExpression read the operator text themselves and do
        /// not go through here.
        /// </summary>
        private Token BuildUnaryOperator(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildOperator(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildNumber(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildID(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildGT(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildLT(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildGTE(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildLTE(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildEQ(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildNEQ(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildNOT(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildBOOL_KEYWORD(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildTRUE(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildFALSE(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildPLUS(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildMINUS(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildDIVIDE(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildMULTIPLY(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildLPAREN(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildRPAREN(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildQUOTE(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildTERNARYOP(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildCOLON(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildSEMI(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        /// <summary>
        /// String content and string literal nodes likewise become plain Tokens when dispatched on
        /// their own, while BuildQuestion and BuildLiteralExpression read STRING_CONTENT text
        /// directly.
        /// </summary>
        private Token BuildSTRING_CONTENT(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
        private Token BuildSTRING_LITERAL(PegNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }
    }
}
