/*
 * Turns the PEG parse tree for a style sheet, together with the form and expression rules it
 * embeds, into a tree of model objects. BuildTree reads each node's rule id as an EQLSPeg value
 * and dispatches to one builder per rule. Composite builders find their children by rule type,
 * create the model object, record its span with BuildSpan, and then recurse through BuildTree for
 * each child, so data flows down the parse tree and finished objects flow back up. Wrapper rules
 * return whatever their first child builds, and terminal rules become Tokens through BuildToken.
 * The static dictionaries are read-only tables handed to BuildAndCollect for repeated children.
 */
using System;
using System.Collections.Generic;

using Evvidor.Onion;
using Evvidor.Onion.Parsing;
using ObraRen.QLS;
using ObraRen.QL;
using ObraRen.QExp;

namespace ObraRen.QLS.Parser
{
	/// <summary>
	/// Adds no instance state of its own: the file name and source text go to the base class, and
	/// every builder works only on the PegNode it is given plus the shared static tables.
	/// </summary>
	public class QLSAstBuilder : BaseAstBuilder
	{
		#region QLSAstBuilder methodology

		/**
		 * Initializes a new instance of the QLSAstBuilder class.
		 * 
		 * @param filename	The path to the source file.
		 * 
		 * @param sourceData	The contents of the source file.
		 */
		public QLSAstBuilder( string filename, string sourceData ) :
			base( filename, sourceData )
		{
		}

		/**
		 * Recursively construct the AST from the PEG parser output
		 * tree, starting with a given node.
		 * 
		 * @param node	A ParserOutputTree node from which to start.
		 * 				Children of this node will also be processed.
		 * 
		 * @return	An IModelElement that is fully initialized.
		 */
		public override IModelElement BuildTree( PegNode node )
		{
			// Every recursive step goes through here, so a wrapper rule whose child_ is null, or a
			// lookup that found nothing, surfaces as this ArgumentNullException rather than as a
			// null result.
			if( node == null )
				throw new ArgumentNullException( "node" );

			// The switch must hold a case for each EQLSPeg value the parser can produce. Each case
			// hands the same node to its builder, and that builder decides which children to
			// recurse into, so the switch itself never touches children.
			switch( (EQLSPeg)node.id_ ) {
				case EQLSPeg.FormStyle:
					return BuildFormStyle( node );
				case EQLSPeg.Style:
					return BuildStyle( node );
				case EQLSPeg.StyleDef:
					return BuildStyleDef( node );
				case EQLSPeg.QuestionStyle:
					return BuildQuestionStyle( node );
				case EQLSPeg.StyleProperty:
					return BuildStyleProperty( node );
				case EQLSPeg.SectionStyle:
					return BuildSectionStyle( node );
				case EQLSPeg.STYLE:
					return BuildSTYLE( node );
				case EQLSPeg.SECTION:
					return BuildSECTION( node );
				case EQLSPeg.ExpressionMain:
					return BuildExpressionMain( node );
				case EQLSPeg.Expression:
					return BuildExpression( node );
				case EQLSPeg.TernaryExpression:
					return BuildTernaryExpression( node );
				case EQLSPeg.Expression2:
					return BuildExpression2( node );
				case EQLSPeg.UnaryExpression:
					return BuildUnaryExpression( node );
				case EQLSPeg.BinaryExpression:
					return BuildBinaryExpression( node );
				case EQLSPeg.BasicExpression:
					return BuildBasicExpression( node );
				case EQLSPeg.ParentesisExpression:
					return BuildParentesisExpression( node );
				case EQLSPeg.NumberExpression:
					return BuildNumberExpression( node );
				case EQLSPeg.LiteralExpression:
					return BuildLiteralExpression( node );
				case EQLSPeg.BooleanLiteralExpression:
					return BuildBooleanLiteralExpression( node );
				case EQLSPeg.Term:
					return BuildTerm( node );
				case EQLSPeg.UnaryOperator:
					return BuildUnaryOperator( node );
				case EQLSPeg.Operator:
					return BuildOperator( node );
				case EQLSPeg.Number:
					return BuildNumber( node );
				case EQLSPeg.ID:
					return BuildID( node );
				case EQLSPeg.GT:
					return BuildGT( node );
				case EQLSPeg.LT:
					return BuildLT( node );
				case EQLSPeg.GTE:
					return BuildGTE( node );
				case EQLSPeg.LTE:
					return BuildLTE( node );
				case EQLSPeg.EQ:
					return BuildEQ( node );
				case EQLSPeg.NEQ:
					return BuildNEQ( node );
				case EQLSPeg.NOT:
					return BuildNOT( node );
				case EQLSPeg.BOOL_KEYWORD:
					return BuildBOOL_KEYWORD( node );
				case EQLSPeg.TRUE:
					return BuildTRUE( node );
				case EQLSPeg.FALSE:
					return BuildFALSE( node );
				case EQLSPeg.PLUS:
					return BuildPLUS( node );
				case EQLSPeg.MINUS:
					return BuildMINUS( node );
				case EQLSPeg.DIVIDE:
					return BuildDIVIDE( node );
				case EQLSPeg.MULTIPLY:
					return BuildMULTIPLY( node );
				case EQLSPeg.LPAREN:
					return BuildLPAREN( node );
				case EQLSPeg.RPAREN:
					return BuildRPAREN( node );
				case EQLSPeg.QUOTE:
					return BuildQUOTE( node );
				case EQLSPeg.TERNARYOP:
					return BuildTERNARYOP( node );
				case EQLSPeg.COLON:
					return BuildCOLON( node );
				case EQLSPeg.SEMI:
					return BuildSEMI( node );
				case EQLSPeg.STRING_CONTENT:
					return BuildSTRING_CONTENT( node );
				case EQLSPeg.STRING_LITERAL:
					return BuildSTRING_LITERAL( node );
				case EQLSPeg.Form:
					return BuildForm( node );
				case EQLSPeg.BlockItem:
					return BuildBlockItem( node );
				case EQLSPeg.Question:
					return BuildQuestion( node );
				case EQLSPeg.IfClause:
					return BuildIfClause( node );
				case EQLSPeg.FORM:
					return BuildFORM( node );
				case EQLSPeg.LPARAM:
					return BuildLPARAM( node );
				case EQLSPeg.RPARAM:
					return BuildRPARAM( node );
				case EQLSPeg.LBRACKET:
					return BuildLBRACKET( node );
				case EQLSPeg.RBRACKET:
					return BuildRBRACKET( node );
				case EQLSPeg.IF:
					return BuildIF( node );
				// Any id with no case lands here and fails loudly, naming the enum value, so
				// adding a grammar rule without a matching case and builder is caught on the first
				// input that uses it.
				default:
					// Missing case statement (new rule added to the parser?)
					throw new System.ComponentModel.InvalidEnumArgumentException(
						"QLSAstBuilder case missing: " + (EQLSPeg)node.id_ );
			}
		}

		#endregion

		#region Rule handling mappings and methods

		#region Builder mapping definitions

		/// <summary>
		/// Each table maps one rule id to its own EQLSPeg value. The tables that are used are
		/// passed to BuildAndCollect together with a target list and the first child of a repeated
		/// rule; they are static and never modified, so all builder instances share them.
		/// </summary>
		private static readonly Dictionary<int,object> DicFormStyleF = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Form, EQLSPeg.Form }, };

		private static readonly Dictionary<int,object> DicFormStyleS = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Style, EQLSPeg.Style }, };

		private static readonly Dictionary<int,object> DicStyleNa = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicStyleLa = new Dictionary<int,object>() {
			{ (int)EQLSPeg.STRING_CONTENT, EQLSPeg.STRING_CONTENT }, };

		/// <summary>
		/// Used by BuildStyle for the repeated StyleDef children of a style; DicSectionStyleBi
		/// holds the same single entry for section styles.
		/// </summary>
		private static readonly Dictionary<int,object> DicStyleBi = new Dictionary<int,object>() {
			{ (int)EQLSPeg.StyleDef, EQLSPeg.StyleDef }, };

		private static readonly Dictionary<int,object> DicQuestionStyleNaq = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicQuestionStyleSp = new Dictionary<int,object>() {
			{ (int)EQLSPeg.StyleProperty, EQLSPeg.StyleProperty }, };

		private static readonly Dictionary<int,object> DicStylePropertyKey = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicStylePropertyExp = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicSectionStyleNa = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicSectionStyleLa = new Dictionary<int,object>() {
			{ (int)EQLSPeg.STRING_CONTENT, EQLSPeg.STRING_CONTENT }, };

		private static readonly Dictionary<int,object> DicSectionStyleBi = new Dictionary<int,object>() {
			{ (int)EQLSPeg.StyleDef, EQLSPeg.StyleDef }, };

		private static readonly Dictionary<int,object> DicTernaryExpressionCo = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression2, EQLSPeg.Expression2 }, };

		private static readonly Dictionary<int,object> DicTernaryExpressionT = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicTernaryExpressionF = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicUnaryExpressionOp = new Dictionary<int,object>() {
			{ (int)EQLSPeg.UnaryOperator, EQLSPeg.UnaryOperator }, };

		private static readonly Dictionary<int,object> DicUnaryExpressionInner = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicBinaryExpressionL = new Dictionary<int,object>() {
			{ (int)EQLSPeg.BasicExpression, EQLSPeg.BasicExpression }, };

		private static readonly Dictionary<int,object> DicBinaryExpressionOp = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Operator, EQLSPeg.Operator }, };

		private static readonly Dictionary<int,object> DicBinaryExpressionR = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicParentesisExpressionExp = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicNumberExpressionNe = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Number, EQLSPeg.Number }, };

		private static readonly Dictionary<int,object> DicLiteralExpressionStr = new Dictionary<int,object>() {
			{ (int)EQLSPeg.STRING_CONTENT, EQLSPeg.STRING_CONTENT }, };

		private static readonly Dictionary<int,object> DicBooleanLiteralExpressionVal = new Dictionary<int,object>() {
			{ (int)EQLSPeg.BOOL_KEYWORD, EQLSPeg.BOOL_KEYWORD }, };

		private static readonly Dictionary<int,object> DicTermId = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicFormName = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicFormBi = new Dictionary<int,object>() {
			{ (int)EQLSPeg.BlockItem, EQLSPeg.BlockItem }, };

		private static readonly Dictionary<int,object> DicQuestionNa = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicQuestionStr = new Dictionary<int,object>() {
			{ (int)EQLSPeg.STRING_CONTENT, EQLSPeg.STRING_CONTENT }, };

		private static readonly Dictionary<int,object> DicQuestionTy = new Dictionary<int,object>() {
			{ (int)EQLSPeg.ID, EQLSPeg.ID }, };

		private static readonly Dictionary<int,object> DicQuestionCalc = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicIfClauseExp = new Dictionary<int,object>() {
			{ (int)EQLSPeg.Expression, EQLSPeg.Expression }, };

		private static readonly Dictionary<int,object> DicIfClauseBi = new Dictionary<int,object>() {
			{ (int)EQLSPeg.BlockItem, EQLSPeg.BlockItem }, };
		#endregion


/// <summary>
/// Pairs a parsed form with an optional style. The node must have a Form child, because the Style
/// search is started from that child and would fail on null.
/// </summary>
private FormStyle BuildFormStyle( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode fChild = node.GetFirstChildOfType( (int)EQLSPeg.Form);
			// The Style is looked up as a sibling after the Form child, not as any child of the
			// node, so only a style that follows the form is picked up.
			PegNode sChild = fChild.FirstBrotherWithType((int)EQLSPeg.Style);

			FormStyle item = new FormStyle();

			BuildSpan( item, node );

			// The cast uses "as", so if BuildTree returns something other than a QL Form, the Form
			// property is left null instead of throwing.
			item.Form = BuildTree( fChild ) as ObraRen.QL.Form;
			
			// The style part is optional: when no Style sibling exists, the Style property keeps
			// its default.
			if (sChild != null && sChild.id_ == (int)EQLSPeg.Style)
			{
			item.Style =  BuildTree( sChild ) as Style;
			}


			return item;
		}
		/// <summary>
		/// Builds a named style with an optional label and its list of style definitions; the ID
		/// child is required because both later searches start from it.
		/// </summary>
		private Style BuildStyle( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode naChild = node.GetFirstChildOfType( (int)EQLSPeg.ID);
			// Both the label and the definitions are searched from the name node, so the
			// definitions are found whether or not a label sits between them.
			PegNode labChild = naChild.FirstBrotherWithType((int)EQLSPeg.STRING_CONTENT);
			// Contrast with BuildSectionStyle, which chains its search through the label and
			// therefore requires one.
			PegNode busChild = naChild.FirstBrotherWithType((int)EQLSPeg.StyleDef);

			Style item = new Style();

			BuildSpan( item, node );

			// The name and label are kept as trimmed text from the child nodes, not as Token
			// objects.
			item.Name = BuildStringTrimmed( naChild );
			
			if (labChild != null && labChild.id_ == (int)EQLSPeg.STRING_CONTENT)
			{
			item.Label = BuildStringTrimmed( labChild );
			}

			// Collects the StyleDef children into the style's existing StyleDefinitions list,
			// using the StyleDef table to say which rule ids belong there.
			BuildAndCollect<StyleDef>( item.StyleDefinitions, busChild, DicStyleBi );
			return item;
		}
		/// <summary>
		/// StyleDef is a wrapper rule: it records no span of its own and returns whatever its first
		/// child builds, which may be a QuestionStyle, a SectionStyle, or another model element.
		/// </summary>
		private IModelElement BuildStyleDef( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode peg = node.child_;


			return BuildTree( peg );

		}
		/// <summary>
		/// Builds the style for one question: the question's name followed by any number of style
		/// properties.
		/// </summary>
		private QuestionStyle BuildQuestionStyle( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode naqChild = node.GetFirstChildOfType( (int)EQLSPeg.ID);
			PegNode spChild = naqChild.FirstBrotherWithType((int)EQLSPeg.StyleProperty);

			QuestionStyle item = new QuestionStyle();

			BuildSpan( item, node );

			item.Name = BuildStringTrimmed( naqChild );
			// The StyleProperty nodes after the name are gathered into StyleProperties through the
			// StyleProperty table.
			BuildAndCollect<StyleProperty>( item.StyleProperties, spChild, DicQuestionStyleSp );
			return item;
		}
		/// <summary>
		/// Builds one key and value pair, where the key is trimmed ID text and the value is a full
		/// expression tree.
		/// </summary>
		private StyleProperty BuildStyleProperty( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode keyChild = node.GetFirstChildOfType( (int)EQLSPeg.ID);
			PegNode expChild = keyChild.FirstBrotherWithType((int)EQLSPeg.Expression);

			StyleProperty item = new StyleProperty();

			BuildSpan( item, node );

			item.Key = BuildStringTrimmed( keyChild );
			// The value stays null if the Expression child builds to something that is not a QExp
			// Expression.
			item.Value = BuildTree( expChild ) as ObraRen.QExp.Expression;
			return item;
		}
		/// <summary>
		/// Builds a section style with a name, a label and nested style definitions, which may
		/// themselves be further section or question styles.
		/// </summary>
		private SectionStyle BuildSectionStyle( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode naChild = node.GetFirstChildOfType( (int)EQLSPeg.ID);
			// Unlike BuildStyle, the StyleDef search starts from the label node, so a section
			// without a STRING_CONTENT child fails here; the label is required.
			PegNode laChild = naChild.FirstBrotherWithType((int)EQLSPeg.STRING_CONTENT);
			PegNode biChild = laChild.FirstBrotherWithType((int)EQLSPeg.StyleDef);

			SectionStyle item = new SectionStyle();

			BuildSpan( item, node );

			item.Name = BuildStringTrimmed( naChild );
			item.Label = BuildStringTrimmed( laChild );
			BuildAndCollect<StyleDef>( item.StyleDefinitions, biChild, DicSectionStyleBi );
			return item;
		}
		/// <summary>
		/// STYLE, SECTION and the other keyword and punctuation rules below are terminals, and each
		/// one simply wraps its node in a Token. They exist so that BuildTree has a case for every
		/// rule id.
		/// </summary>
		private Token BuildSTYLE( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildSECTION( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		/// <summary>
		/// ExpressionMain, Expression and Expression2 are wrapper rules; each returns the model
		/// element built for its first child, so no wrapper object appears in the expression tree.
		/// </summary>
		private IModelElement BuildExpressionMain( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode peg = node.child_;


			return BuildTree( peg );

		}
		private IModelElement BuildExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode peg = node.child_;


			return BuildTree( peg );

		}
		/// <summary>
		/// Builds condition ? a : b. The condition is an Expression2 node, and the two branches are
		/// Expression nodes that follow it.
		/// </summary>
		private TernaryExpression BuildTernaryExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode coChild = node.GetFirstChildOfType( (int)EQLSPeg.Expression2);
			PegNode tChild = coChild.FirstBrotherWithType((int)EQLSPeg.Expression);
			// The false branch is searched from the true branch's node rather than from the
			// condition, so the two branches are taken in order and map to separate children.
			PegNode fChild = tChild.FirstBrotherWithType((int)EQLSPeg.Expression);

			TernaryExpression item = new TernaryExpression();

			BuildSpan( item, node );

			item.Condition = BuildTree( coChild ) as ObraRen.QExp.Expression;
			item.PositiveExpression = BuildTree( tChild ) as ObraRen.QExp.Expression;
			item.NegativeExpression = BuildTree( fChild ) as ObraRen.QExp.Expression;
			return item;
		}
		private IModelElement BuildExpression2( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode peg = node.child_;


			return BuildTree( peg );

		}
		/// <summary>
		/// Builds a prefix operator applied to an inner expression; the UnaryOperator child must
		/// come before the Expression child.
		/// </summary>
		private UnaryExpression BuildUnaryExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode opChild = node.GetFirstChildOfType( (int)EQLSPeg.UnaryOperator);
			PegNode innerChild = opChild.FirstBrotherWithType((int)EQLSPeg.Expression);

			UnaryExpression item = new UnaryExpression();

			BuildSpan( item, node );

			// The operator is stored as trimmed source text, not as a Token, so later code
			// compares it as a string.
			item.Operator = BuildStringTrimmed( opChild );
			item.InnerExpression = BuildTree( innerChild ) as ObraRen.QExp.Expression;
			return item;
		}
		/// <summary>
		/// Builds left-operator-right. The left side is a BasicExpression while the right side is a
		/// full Expression, so any further operators are nested into the right operand.
		/// </summary>
		private BinaryExpression BuildBinaryExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			// For example, with operands a, b and c joined by two operators, Left holds a,
			// Operator holds the first operator, and Right holds the BinaryExpression built for b
			// and c.
			PegNode lChild = node.GetFirstChildOfType( (int)EQLSPeg.BasicExpression);
			PegNode opChild = lChild.FirstBrotherWithType((int)EQLSPeg.Operator);
			PegNode rChild = opChild.FirstBrotherWithType((int)EQLSPeg.Expression);

			BinaryExpression item = new BinaryExpression();

			BuildSpan( item, node );

			item.Left = BuildTree( lChild ) as ObraRen.QExp.Expression;
			item.Operator = BuildStringTrimmed( opChild );
			item.Right = BuildTree( rChild ) as ObraRen.QExp.Expression;
			return item;
		}
		private IModelElement BuildBasicExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode peg = node.child_;


			return BuildTree( peg );

		}
		/// <summary>
		/// The parentheses themselves are not kept; only the inner Expression is built and stored,
		/// while the span still covers the whole node.
		/// </summary>
		private ParentesisExpression BuildParentesisExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode expChild = node.GetFirstChildOfType( (int)EQLSPeg.Expression);

			ParentesisExpression item = new ParentesisExpression();

			BuildSpan( item, node );

			item.InnerExpression = BuildTree( expChild ) as ObraRen.QExp.Expression;
			return item;
		}
		/// <summary>
		/// The numeral is stored as its trimmed text in StringValue; this builder does no numeric
		/// conversion, so nothing here checks for a bad format or overflow.
		/// </summary>
		private NumericExpression BuildNumberExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode neChild = node.GetFirstChildOfType( (int)EQLSPeg.Number);

			NumericExpression item = new NumericExpression();

			BuildSpan( item, node );

			item.StringValue = BuildStringTrimmed( neChild );
			return item;
		}
		private LiteralExpression BuildLiteralExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode strChild = node.GetFirstChildOfType( (int)EQLSPeg.STRING_CONTENT);

			LiteralExpression item = new LiteralExpression();

			BuildSpan( item, node );

			item.Literal = BuildStringTrimmed( strChild );
			return item;
		}
		/// <summary>
		/// Like numbers, a boolean literal keeps its keyword text in StringValue rather than a
		/// parsed bool.
		/// </summary>
		private BooleanLiteralExpression BuildBooleanLiteralExpression( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode valChild = node.GetFirstChildOfType( (int)EQLSPeg.BOOL_KEYWORD);

			BooleanLiteralExpression item = new BooleanLiteralExpression();

			BuildSpan( item, node );

			item.StringValue = BuildStringTrimmed( valChild );
			return item;
		}
		/// <summary>
		/// A Term is a reference to an identifier, stored by name only; resolving it to a question
		/// is left to whoever consumes the tree.
		/// </summary>
		private TermExpression BuildTerm( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode idChild = node.GetFirstChildOfType( (int)EQLSPeg.ID);

			TermExpression item = new TermExpression();

			BuildSpan( item, node );

			item.Identifier = BuildStringTrimmed( idChild );
			return item;
		}
		/// <summary>
		/// These terminal builders also serve when a composite rule's child is built through
		/// BuildTree, although the composite builders above read operator and identifier text
		/// directly.
		/// </summary>
		private Token BuildUnaryOperator( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildOperator( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildNumber( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildID( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildGT( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildLT( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildGTE( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildLTE( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildEQ( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildNEQ( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildNOT( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildBOOL_KEYWORD( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildTRUE( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildFALSE( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildPLUS( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildMINUS( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildDIVIDE( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildMULTIPLY( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildLPAREN( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildRPAREN( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildQUOTE( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildTERNARYOP( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildCOLON( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildSEMI( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildSTRING_CONTENT( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildSTRING_LITERAL( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		/// <summary>
		/// Builds a QL form: its name, followed by its block items collected into Blocks through
		/// the BlockItem table.
		/// </summary>
		private ObraRen.QL.Form BuildForm( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode naChild = node.GetFirstChildOfType( (int)EQLSPeg.ID);
			PegNode biChild = naChild.FirstBrotherWithType((int)EQLSPeg.BlockItem);

			ObraRen.QL.Form item = new ObraRen.QL.Form();

			BuildSpan( item, node );

			item.Name = BuildStringTrimmed( naChild );
			BuildAndCollect<ObraRen.QL.Block>( item.Blocks, biChild, DicFormBi );
			return item;
		}
		/// <summary>
		/// BlockItem is a wrapper; its first child is typically a Question or an IfClause, and that
		/// child's result is returned as the block.
		/// </summary>
		private IModelElement BuildBlockItem( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode peg = node.child_;


			return BuildTree( peg );

		}
		/// <summary>
		/// Builds a question from, in order, its name, its label, its type and an optional
		/// calculation expression.
		/// </summary>
		private ObraRen.QL.Question BuildQuestion( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode naChild = node.GetFirstChildOfType( (int)EQLSPeg.ID);
			PegNode strChild = naChild.FirstBrotherWithType((int)EQLSPeg.STRING_CONTENT);
			// The type is the next ID after the label. Searching from strChild, and not from
			// naChild, keeps it from matching the name ID again.
			PegNode tyChild = strChild.FirstBrotherWithType((int)EQLSPeg.ID);
			PegNode calcChild = tyChild.FirstBrotherWithType((int)EQLSPeg.Expression);

			ObraRen.QL.Question item = new ObraRen.QL.Question();

			BuildSpan( item, node );

			item.Name = BuildStringTrimmed( naChild );
			item.Label = BuildStringTrimmed( strChild );
			item.Type = BuildStringTrimmed( tyChild );
			
			// Questions without a calculation leave Calculation unset, since calcChild is null
			// when no Expression follows the type.
			if (calcChild != null && calcChild.id_ == (int)EQLSPeg.Expression)
			{
			item.Calculation =  BuildTree( calcChild ) as ObraRen.QExp.Expression;
			}


			return item;
		}
		/// <summary>
		/// Builds a conditional block: a condition expression followed by the block items that
		/// belong to it.
		/// </summary>
		private ObraRen.QL.ClauseBlock BuildIfClause( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			PegNode expChild = node.GetFirstChildOfType( (int)EQLSPeg.Expression);
			PegNode biChild = expChild.FirstBrotherWithType((int)EQLSPeg.BlockItem);

			ObraRen.QL.ClauseBlock item = new ObraRen.QL.ClauseBlock();

			BuildSpan( item, node );

			item.Condition = BuildTree( expChild ) as ObraRen.QExp.Expression;
			// Nested blocks go into the clause's own Blocks list, so if-clauses can contain
			// questions and further if-clauses to any depth.
			BuildAndCollect<ObraRen.QL.Block>( item.Blocks, biChild, DicIfClauseBi );
			return item;
		}
		/// <summary>
		/// The form keyword, the parenthesis and bracket rules, and IF are terminals that become
		/// plain Tokens like the style terminals above.
		/// </summary>
		private Token BuildFORM( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildLPARAM( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildRPARAM( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildLBRACKET( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildRBRACKET( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}
		private Token BuildIF( PegNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			return BuildToken( node );
		}


		#endregion
	}
}
