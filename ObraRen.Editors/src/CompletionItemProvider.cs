/*
 * Builds two shared completion lists once, in the static constructor: one item per question type
 * enum member and four fixed style property keys. Both are mutable lists behind public getters, so
 * a change made by one caller is seen by every other user.
 */
namespace ObraRen.Editors
{
    using System;
    using System.Collections.Generic;
    using Evvidor.Editors;
    using QL;

    public class CompletionItemProvider
    {
        static CompletionItemProvider()
        {
            QuestionTypes = new List<CompletionItem>();
            
            foreach (var questionType in Enum.GetValues(typeof(QuestionType)))
            {
                // Names are lowercased enum names while descriptions keep the original casing; a
                // member named Money gives name "money" and description "Money Description.".
                QuestionTypes.Add(new CompletionItem { Name = questionType.ToString().ToLower(), Type= CompletionItem.ItemType.ClassType, Description = questionType.ToString() + " Description." });
            }

            StylePropertyKeys = new List<CompletionItem>();
            // Style keys keep their capitalised spelling, unlike question types, and appear in
            // this fixed order.
            StylePropertyKeys.Add(new CompletionItem { Name = "Color", Type = CompletionItem.ItemType.AttributeType, Description = "Color Description." });
            StylePropertyKeys.Add(new CompletionItem { Name = "Control", Type = CompletionItem.ItemType.AttributeType, Description = "Control Description." });
            StylePropertyKeys.Add(new CompletionItem { Name = "FontStyle", Type = CompletionItem.ItemType.AttributeType, Description = "FontStyle Description." });
            StylePropertyKeys.Add(new CompletionItem { Name = "Font", Type = CompletionItem.ItemType.AttributeType, Description = "Font Description." });
        }

        public static List<CompletionItem> QuestionTypes { get; private set; }
        public static List<CompletionItem> StylePropertyKeys { get; private set; }
    }
}
