/*
 * Supplies a fixed set of example form specifications, each a titled text written in the form
 * language and, in the last two, followed by a style block. GetSamples builds a new list of eleven
 * QLSample objects on every call and returns it in a set order. QLSample holds only a title and
 * the spec text, and it converts to its title when turned into a string. Some samples hold
 * constructs that their own titles mark as not permitted or not yet supported, such as conditions
 * that depend on each other.
 */
using System;
using System.Collections.Generic;

namespace obraRen
{
    /// <summary>
    /// Provides samples specifications of forms for the generater.
    /// </summary>
    public static class SampleProvider
    {
        /// <summary>
        /// Gets the samples.
        /// </summary>
        /// <returns></returns>
        public static IReadOnlyList<QLSample> GetSamples()
        {
            // A new list and new QLSample objects are built on each call, so a caller that edits a
            // sample's Spec or Title does not change what later calls return.
            List<QLSample> samples = new List<QLSample>();

            // All eleven samples are added in one AddRange call, and this order is the order of
            // the returned list: the base sample comes first and the two styled samples come last.
            // The cyclic, determinism and definition samples describe forms that their own titles
            // flag as problem cases or as unsupported.
            samples.AddRange(new[]
            {
                #region base sample

                new QLSample
                {
                    // Each Spec is a verbatim string, so a doubled quote inside it stands for one
                    // quote character in the form text. Tabs, spaces and line breaks are kept
                    // exactly as written, including the mixed tab and space indentation.
                    Title = "Base sample",
                    Spec =
@"form Box1HouseOwning {
	hasSoldHouse: ""Did you sell a house in 2010?"" boolean
	hasBoughtHouse: ""Did you by a house in 2010?"" boolean
	hasMaintLoan: ""Did you enter a loan for maintenance/reconstruction?"" boolean
	
	if (hasSoldHouse) {
		sellYear:     ""Year when the house was sold:"" integer
		sellingPrice: ""Price the house was sold for:"" money
		privateDebt: ""Private debts for the sold house:"" money
        comments: ""Additional comments:"" string
		valueResidue: ""Value residue:"" money(sellingPrice - privateDebt)
	}
}"
                },

                #endregion


                #region all data types

                new QLSample
                {
                    Title = "All data types sample",
                    Spec =
@"form AllTypesofQuestion {
	qInt: ""Integer?"" integer
	qDecimal: ""Decimal?"" decimal
	qMoney: ""Money?"" money
	qString: ""String?"" string
	qDate: ""Date?"" date
	qBool: ""Boolean?"" boolean
}"
                },

                #endregion


                #region one question

                new QLSample
                {
                    Title = "One question",
                    Spec = 
@"form OneQuestion {
	hasSoldHouse: ""Did you sell a house in 2010?"" boolean
}"
                },

                #endregion

                #region two questions

                new QLSample
                {
                    Title = "Two questions",
                    Spec = 
@"form TwoQuestions{
	hasSoldHouse: ""Did you sell a house in 2010?"" boolean
	hasBoughtHouse: ""Did you by a house in 2010?"" boolean
}"
                },

                #endregion

                #region block sample

                new QLSample
                {
                    Title = "Block sample",
                    Spec = 
@"form Box1HouseOwning {
	hasSoldHouse: ""Did you sell a house in 2010?"" boolean
	
	if (hasSoldHouse) {
		sellingPrice: ""Price the house was sold for:"" money
		privateDebt: ""Private debts for the sold house:"" money
		valueResidue: ""Value residue:"" money(sellingPrice - privateDebt)
	}
}"
                },

                #endregion


                #region Cyclic dependence

                new QLSample
                {
                    Title = "Cyclic dependencies (1)",
                    Spec = 
@"form CyclicDependence1 {
	if (x) { y: ""Y?"" boolean }
    if (y) { x: ""X?"" boolean }
}"
                },

                new QLSample
                {
                    Title = "Cyclic dependencies (2)",
                    Spec =
@"form CyclicDependence2 {
	if (x) { y: ""Y?"" boolean }
    if (y) { x: ""X?"" boolean }

	if (a) { b: ""B?"" boolean }
    if (b) { c: ""C?"" boolean }
    if (c) { a: ""A?"" boolean }
}"
                },

                #endregion

                #region Determinism check

                new QLSample
                {
                    Title = "Determinim check (not permited)",
                    Spec =
@"form CyclicDependence1 {
    x: ""X?"" boolean 

    if (x) { a: ""A?"" boolean }
    if (!x) { a: ""A?"" boolean }
}"
                },

                new QLSample
                {
                    Title = "Definition sample (not yet supported)",
                    Spec =
@"form CyclicDependence1 {
    def a: ""A?"" boolean
    
    if (x) { a }
    if (!x) { a }
}"
                },

                #endregion

                #region Style sample

                new QLSample
                {
                    Title = "Sample with style",
                    Spec =
@"form Box1HouseOwning {
	hasSoldHouse: ""Did you sell a house in 2010?"" boolean
	hasBoughtHouse: ""Did you by a house in 2010?"" boolean
	hasMaintLoan: ""Did you enter a loan for maintenance/reconstruction?"" boolean
	
	if (hasSoldHouse) {
		sellYear:     ""Year when the house was sold:"" integer
		sellingPrice: ""Price the house was sold for:"" money
		privateDebt: ""Private debts for the sold house:"" money
        comments: ""Additional comments:"" string
		valueResidue: ""Value residue:"" money(sellingPrice - privateDebt)
	}
}
style Box1HouseOwning ""Tax Form. Welcome back, one more time! }:-D"" {
    hasBoughtHouse: { Font: Calibri; FontStyle: Italic;  Color: Red; Control: combobox; }    
    section sec1 ""Section 1""
    {
        hasSoldHouse: {  FontStyle: Bold; Color: Black; Control: checkbox; }
        hasMaintLoan: {  FontStyle: Bold; Color: Black; Control: radio; }
    }
    sellingPrice: { Color: (sellingPrice > 1000) ? Black : Red ; }
    valueResidue: { Color: (sellingPrice > 1) ? Black : Red ; }
}
"
                },

                new QLSample
                {
                    Title = "All controls",
                    Spec =
@"form AllControlTypes {
	qMoney: ""Money?"" money
	qStringA: ""String?"" string
	qStringB: ""String Area?"" string
	qBool1: ""Boolean 1?"" boolean
	qBool2: ""Boolean 2?"" boolean
	qBool3: ""Boolean 3?"" boolean
}
style AllControlTypes ""All control type samples"" {
    qMoney: { Control: text; }    
    qStringA: { Control: text; }    
    qStringB: { Control: textarea; }    
    qBool1: { Control: checkbox; }    
    qBool2: { Control: combobox; }    
    qBool3: { Control: radio; }    
}"
                },


                #endregion

            });

            // The list is handed out through the IReadOnlyList interface, but the object itself is
            // still the List built above.
            return samples;
        }

    }


    #region Class QLSample

    /// <summary>
    /// Represent a sample specification of forms for the generater
    /// </summary>
    public class QLSample
    {
        /// <summary>
        /// Title is the label for a sample, and it is also what ToString returns.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Spec holds the whole form text as one string, and for the styled samples it also holds
        /// the style block that follows the form.
        /// </summary>
        public string Spec { get; set; }

        public override string ToString()
        {
            // Returns Title as it is, so a sample whose Title was never set converts to null
            // rather than to a type name.
            return Title;
        }

    }

    #endregion

}
