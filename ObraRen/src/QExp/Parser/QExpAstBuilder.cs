/*
 * Turns a parse tree for the QExp expression grammar into model elements by recursive dispatch on
 * each node's rule id. BuildTree is the only method that switches on the id. Each builder it calls
 * checks its node for null and then does one of three things: passes its first child back into
 * BuildTree, builds a typed expression from children found by rule id, or wraps the node as a
 * Token. The typed builders find each child by searching after the one found before it. They call
 * BuildSpan(result, node) and then fill their operands by recursion, so a whole expression is
 * built depth first from one BuildTree call. The only instance state is what the base constructor
 * receives; the dictionaries are static and are never written after they are initialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Evvidor.Onion;
using Evvidor.Onion.Parsing;

namespace ObraRen.QExp.Parser
{
    /// <summary>
    /// Derives from BaseAstBuilder, which supplies the BuildSpan, BuildToken and BuildStringTrimmed
    /// members called unqualified throughout this class.
    /// </summary>
    public class QExpAstBuilder : BaseAstBuilder
    {

        /// <summary>
        /// Both arguments are passed to the base unchanged; this class keeps no per-instance fields
        /// of its own.
        /// </summary>
        public QExpAstBuilder(string filename, string sourceData) : base(filename, sourceData)
        { }

        /// <summary>
        /// Dispatches on the node's rule id to the builder for that rule; pass-through rules return
        /// their single child's element, token rules return a Token.
        /// </summary>
        public override IModelElement BuildTree(PegNode node)
        {
            // A null node passed down by one of the builders' BuildTree calls fails here with
            // ArgumentNullException naming node.
            if(node == null) throw new ArgumentNullException("node");

            // Casting the int id to EQExpPeg never fails, so an id with no enum member also falls
            // through to the default branch and throws there.
            switch((EQExpPeg)node.id_)
            {
                // ExpressionMain, Expression, Expression2 and BasicExpression are pass-through
                // cases: each returns whatever BuildTree builds for the node's first child.
                case EQExpPeg.ExpressionMain:
                    return BuildExpressionMain(node );
            
                case EQExpPeg.Expression:
                    return BuildExpression(node );
            
                // The typed cases (ternary, unary, binary, parenthesis, number, literal, boolean
                // and term) each return a new element with its span set from this node.
                case EQExpPeg.TernaryExpression:
                    return BuildTernaryExpression(node );
            
                case EQExpPeg.Expression2:
                    return BuildExpression2(node );
            
                case EQExpPeg.UnaryExpression:
                    return BuildUnaryExpression(node );
            
                case EQExpPeg.BinaryExpression:
                    return BuildBinaryExpression(node );
            
                case EQExpPeg.BasicExpression:
                    return BuildBasicExpression(node );
            
                case EQExpPeg.ParentesisExpression:
                    return BuildParentesisExpression(node );
            
                case EQExpPeg.NumberExpression:
                    return BuildNumberExpression(node );
            
                case EQExpPeg.LiteralExpression:
                    return BuildLiteralExpression(node );
            
                case EQExpPeg.BooleanLiteralExpression:
                    return BuildBooleanLiteralExpression(node );
            
                case EQExpPeg.Term:
                    return BuildTerm(node );
            
                // From UnaryOperator onward every case yields a Token. The typed builders never
                // send their operator or literal children here; they read that text with
                // BuildStringTrimmed instead.
                case EQExpPeg.UnaryOperator:
                    return BuildUnaryOperator(node );
            
                case EQExpPeg.Operator:
                    return BuildOperator(node );
            
                case EQExpPeg.Number:
                    return BuildNumber(node );
            
                case EQExpPeg.ID:
                    return BuildID(node );
            
                case EQExpPeg.GT:
                    return BuildGT(node );
            
                case EQExpPeg.LT:
                    return BuildLT(node );
            
                case EQExpPeg.GTE:
                    return BuildGTE(node );
            
                case EQExpPeg.LTE:
                    return BuildLTE(node );
            
                case EQExpPeg.EQ:
                    return BuildEQ(node );
            
                case EQExpPeg.NEQ:
                    return BuildNEQ(node );
            
                case EQExpPeg.NOT:
                    return BuildNOT(node );
            
                case EQExpPeg.BOOL_KEYWORD:
                    return BuildBOOL_KEYWORD(node );
            
                case EQExpPeg.TRUE:
                    return BuildTRUE(node );
            
                case EQExpPeg.FALSE:
                    return BuildFALSE(node );
            
                case EQExpPeg.PLUS:
                    return BuildPLUS(node );
            
                case EQExpPeg.MINUS:
                    return BuildMINUS(node );
            
                case EQExpPeg.DIVIDE:
                    return BuildDIVIDE(node );
            
                case EQExpPeg.MULTIPLY:
                    return BuildMULTIPLY(node );
            
                case EQExpPeg.LPAREN:
                    return BuildLPAREN(node );
            
                case EQExpPeg.RPAREN:
                    return BuildRPAREN(node );
            
                case EQExpPeg.QUOTE:
                    return BuildQUOTE(node );
            
                case EQExpPeg.TERNARYOP:
                    return BuildTERNARYOP(node );
            
                case EQExpPeg.COLON:
                    return BuildCOLON(node );
            
                case EQExpPeg.SEMI:
                    return BuildSEMI(node );
            
                case EQExpPeg.STRING_CONTENT:
                    return BuildSTRING_CONTENT(node );
            
                case EQExpPeg.STRING_LITERAL:
                    return BuildSTRING_LITERAL(node );
            
                default:
                    // Reached when a rule id has no case here, so any rule added to the grammar
                    // needs a matching case.
                    throw new InvalidEnumArgumentException("QExpAstBuilder case missing: " + ((EQExpPeg)node.id_));
            }
        }


        /// <summary>
        /// Pass-through rule: only the first child is built, so any further children are ignored.
        /// </summary>
        private IModelElement BuildExpressionMain(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            // No BuildSpan call happens here, so the extent of the pass-through node itself is not
            // recorded on the returned element.
            return BuildTree(node.child_);
        }







        /// <summary>
        /// Returns IModelElement rather than Expression, so a caller that needs an Expression has
        /// to cast the result.
        /// </summary>
        private IModelElement BuildExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
    
        /// <summary>
        /// These maps record which rule id each child lookup targets.
        /// </summary>
        private static readonly Dictionary<int, object> DicTernaryExpressionCo = new Dictionary<int, object> { { (int)EQExpPeg.Expression2, EQExpPeg.Expression2 } };
        /// <summary>
        /// T and F hold identical entries; the true and false branches are told apart only by their
        /// order among the children.
        /// </summary>
        private static readonly Dictionary<int, object> DicTernaryExpressionT = new Dictionary<int, object> { { (int)EQExpPeg.Expression, EQExpPeg.Expression } };
        private static readonly Dictionary<int, object> DicTernaryExpressionF = new Dictionary<int, object> { { (int)EQExpPeg.Expression, EQExpPeg.Expression } };
        /// <summary>
        /// Expects children in order condition, then true branch, then false branch; each lookup
        /// starts from the previous node, so the second Expression is found after the first.
        /// </summary>
        private TernaryExpression BuildTernaryExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            var co = node.GetFirstChildOfType((int)EQExpPeg.Expression2);
            // If no Expression2 child exists, co is null and this call throws NullReferenceException
            // rather than ArgumentNullException.
            var t = co.FirstBrotherWithType((int)EQExpPeg.Expression);
            // With children ordered Expression2, X, Expression, Y, Expression, co is the first, t
            // the third and f the fifth. If this lookup comes back null, the failure surfaces
            // below at BuildTree(f) as ArgumentNullException rather than here.
            var f = t.FirstBrotherWithType((int)EQExpPeg.Expression);
            var result = new TernaryExpression();
            // The span covers the whole ternary node, so it includes the condition and both
            // branches.
            BuildSpan(result,node);
            // "as Expression" yields null when the built element is not an Expression, for example
            // a Token.
            result.Condition = BuildTree(co) as Expression;
            // Positive is the branch found right after the condition and negative the one after
            // that, matching the order traced above.
            result.PositiveExpression = BuildTree(t) as Expression;
            result.NegativeExpression = BuildTree(f) as Expression;
            return result;
        }







        /// <summary>
        /// Serves as the ternary condition, so the element built from its first child becomes
        /// Condition after the as-cast.
        /// </summary>
        private IModelElement BuildExpression2(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
    
        /// <summary>
        /// Entries for the operator and operand rule ids that BuildUnaryExpression looks up.
        /// </summary>
        private static readonly Dictionary<int, object> DicUnaryExpressionOp = new Dictionary<int, object> { { (int)EQExpPeg.UnaryOperator, EQExpPeg.UnaryOperator } };
        private static readonly Dictionary<int, object> DicUnaryExpressionInner = new Dictionary<int, object> { { (int)EQExpPeg.Expression, EQExpPeg.Expression } };
        /// <summary>
        /// The operand Expression is searched only after the UnaryOperator node.
        /// </summary>
        private UnaryExpression BuildUnaryExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            var op = node.GetFirstChildOfType((int)EQExpPeg.UnaryOperator);
            // Because the search starts from op, an Expression child placed before the operator is
            // never taken as the operand.
            var inner = op.FirstBrotherWithType((int)EQExpPeg.Expression);
            var result = new UnaryExpression();
            BuildSpan(result,node);
            // The operator is stored as trimmed source text, not as a Token.
            result.Operator = BuildStringTrimmed(op);
            result.InnerExpression = BuildTree(inner) as Expression;
            return result;
        }
    
        /// <summary>
        /// Entries for the left, operator and right rule ids that BuildBinaryExpression looks up.
        /// </summary>
        private static readonly Dictionary<int, object> DicBinaryExpressionL = new Dictionary<int, object> { { (int)EQExpPeg.BasicExpression, EQExpPeg.BasicExpression } };
        private static readonly Dictionary<int, object> DicBinaryExpressionOp = new Dictionary<int, object> { { (int)EQExpPeg.Operator, EQExpPeg.Operator } };
        private static readonly Dictionary<int, object> DicBinaryExpressionR = new Dictionary<int, object> { { (int)EQExpPeg.Expression, EQExpPeg.Expression } };
        /// <summary>
        /// Left operand is a BasicExpression, then the Operator, and the right side is a full
        /// Expression, so a chain such as a + b + c nests to the right: a + (b + c).
        /// </summary>
        private BinaryExpression BuildBinaryExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            // Each lookup depends on the previous one being found; a missing child throws
            // NullReferenceException on the next step.
            var l = node.GetFirstChildOfType((int)EQExpPeg.BasicExpression);
            var op = l.FirstBrotherWithType((int)EQExpPeg.Operator);
            // For a - b, l is the BasicExpression for a, op is the Operator node for -, and r is
            // the Expression that follows it.
            var r = op.FirstBrotherWithType((int)EQExpPeg.Expression);
            var result = new BinaryExpression();
            BuildSpan(result,node);
            result.Left = BuildTree(l) as Expression;
            // The operator is kept as text rather than a Token, so comparing operators later means
            // comparing strings.
            result.Operator = BuildStringTrimmed(op);
            result.Right = BuildTree(r) as Expression;
            return result;
        }







        /// <summary>
        /// Used as the left operand of BuildBinaryExpression, so the element built from its child
        /// becomes Left.
        /// </summary>
        private IModelElement BuildBasicExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildTree(node.child_);
        }
    
        /// <summary>
        /// Entry for the single Expression lookup in BuildParentesisExpression.
        /// </summary>
        private static readonly Dictionary<int, object> DicParentesisExpressionExp = new Dictionary<int, object> { { (int)EQExpPeg.Expression, EQExpPeg.Expression } };
        private ParentesisExpression BuildParentesisExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            // Only the inner Expression is kept; the parenthesis tokens take no part in
            // the built element.
            var exp = node.GetFirstChildOfType((int)EQExpPeg.Expression);
            var result = new ParentesisExpression();
            BuildSpan(result,node);
            // The ParentesisExpression wrapper is kept rather than returning the inner element
            // directly, so the grouping stays visible in the tree.
            result.InnerExpression = BuildTree(exp) as Expression;
            return result;
        }
    
        /// <summary>
        /// Entry for the Number lookup in BuildNumberExpression.
        /// </summary>
        private static readonly Dictionary<int, object> DicNumberExpressionNe = new Dictionary<int, object> { { (int)EQExpPeg.Number, EQExpPeg.Number } };
        /// <summary>
        /// The number stays as trimmed text in StringValue; no numeric conversion happens here, so
        /// overflow is not checked.
        /// </summary>
        private NumericExpression BuildNumberExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            // Only the first Number child is read; any later one is ignored.
            var ne = node.GetFirstChildOfType((int)EQExpPeg.Number);
            var result = new NumericExpression();
            BuildSpan(result,node);
            result.StringValue = BuildStringTrimmed(ne);
            return result;
        }
    
        /// <summary>
        /// Entry for the STRING_CONTENT lookup in BuildLiteralExpression.
        /// </summary>
        private static readonly Dictionary<int, object> DicLiteralExpressionStr = new Dictionary<int, object> { { (int)EQExpPeg.STRING_CONTENT, EQExpPeg.STRING_CONTENT } };
        /// <summary>
        /// Keeps the text between the quotes (STRING_CONTENT), so the quote characters are
        /// not part of Literal.
        /// </summary>
        private LiteralExpression BuildLiteralExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            // The search targets STRING_CONTENT itself, so the QUOTE and STRING_LITERAL rules play
            // no part in the value.
            var str = node.GetFirstChildOfType((int)EQExpPeg.STRING_CONTENT);
            var result = new LiteralExpression();
            BuildSpan(result,node);
            result.Literal = BuildStringTrimmed(str);
            return result;
        }
    
        /// <summary>
        /// Entry for the BOOL_KEYWORD lookup in BuildBooleanLiteralExpression.
        /// </summary>
        private static readonly Dictionary<int, object> DicBooleanLiteralExpressionVal = new Dictionary<int, object> { { (int)EQExpPeg.BOOL_KEYWORD, EQExpPeg.BOOL_KEYWORD } };
        /// <summary>
        /// Stores the matched keyword text, for example "true", not a parsed bool.
        /// </summary>
        private BooleanLiteralExpression BuildBooleanLiteralExpression(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            // The text comes from BOOL_KEYWORD and not from a TRUE or FALSE node, so StringValue
            // holds whichever keyword matched.
            var val = node.GetFirstChildOfType((int)EQExpPeg.BOOL_KEYWORD);
            var result = new BooleanLiteralExpression();
            BuildSpan(result,node);
            result.StringValue = BuildStringTrimmed(val);
            return result;
        }
    
        /// <summary>
        /// Entry for the ID lookup in BuildTerm.
        /// </summary>
        private static readonly Dictionary<int, object> DicTermId = new Dictionary<int, object> { { (int)EQExpPeg.ID, EQExpPeg.ID } };
        /// <summary>
        /// Keeps the identifier text only; it is not resolved against any declarations here.
        /// </summary>
        private TermExpression BuildTerm(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            // Only the first ID child is read.
            var id = node.GetFirstChildOfType((int)EQExpPeg.ID);
            var result = new TermExpression();
            BuildSpan(result,node);
            result.Identifier = BuildStringTrimmed(id);
            return result;
        }






        /// <summary>
        /// Token rules below all map the node straight to a Token through BuildToken.
        /// </summary>
        private Token BuildUnaryOperator(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// BuildBinaryExpression reads operator text directly, so this Token form applies only when
        /// BuildTree is called on an Operator node itself.
        /// </summary>
        private Token BuildOperator(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// The Token carries no numeric value; NumericExpression is built from the enclosing
        /// NumberExpression node instead.
        /// </summary>
        private Token BuildNumber(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// Reads the same kind of node that BuildTerm stores as an Identifier string, but returns
        /// it as a Token here.
        /// </summary>
        private Token BuildID(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// GT, LT, GTE, LTE, EQ and NEQ have separate rule ids but identical bodies; nothing here
        /// distinguishes them beyond what BuildToken takes from the node.
        /// </summary>
        private Token BuildGT(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildLT(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildGTE(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildLTE(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildEQ(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildNEQ(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// Like the other token builders, this method differs from its neighbours only in the rule
        /// id that selects it in BuildTree.
        /// </summary>
        private Token BuildNOT(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// BuildBooleanLiteralExpression reads this same keyword node as text; here it becomes a
        /// Token.
        /// </summary>
        private Token BuildBOOL_KEYWORD(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// TRUE and FALSE each get a case of their own, although the boolean literal builder reads
        /// BOOL_KEYWORD rather than these.
        /// </summary>
        private Token BuildTRUE(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildFALSE(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// PLUS, MINUS, DIVIDE and MULTIPLY all produce Tokens of the same shape; inside a binary
        /// expression the operator's text is stored instead.
        /// </summary>
        private Token BuildPLUS(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildMINUS(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildDIVIDE(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildMULTIPLY(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// Parenthesis nodes are left out by BuildParentesisExpression, so they become Tokens only
        /// when passed to BuildTree directly.
        /// </summary>
        private Token BuildLPAREN(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildRPAREN(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// Quote characters stay out of LiteralExpression.Literal, which reads STRING_CONTENT; a
        /// QUOTE node becomes a Token only through this path.
        /// </summary>
        private Token BuildQUOTE(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// BuildTernaryExpression steps over separators like this one by searching for typed
        /// siblings, so they never reach this builder from there.
        /// </summary>
        private Token BuildTERNARYOP(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        private Token BuildCOLON(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// Maps a SEMI node to a Token in the same way as the other token rules.
        /// </summary>
        private Token BuildSEMI(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// This is the same node that BuildLiteralExpression reads as text; here it is wrapped as a
        /// Token instead.
        /// </summary>
        private Token BuildSTRING_CONTENT(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }




        /// <summary>
        /// Wraps the whole literal node as one Token, whereas LiteralExpression stores only the
        /// inner content.
        /// </summary>
        private Token BuildSTRING_LITERAL(PegNode node)
        {
            if(node == null) throw new ArgumentNullException("node");
            return BuildToken(node);
        }



    }
}
