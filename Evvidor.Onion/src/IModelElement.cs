using System;
using System.Text;
using Evvidor.Onion.Validation;

namespace Evvidor.Onion
{
	/// <summary>
	/// What every element of a model offers: identity, traversal, validation, serialization,
	/// merging and comparison.
	/// </summary>
	public interface IModelElement
	{
		Guid Id { get; set; }
		SourceFile SourceFile { get; set; }
		SourceBlock SourceBlock { get; set; }
		IModel Model { get; set; }
		IModelElement ContainerModelElement { get; set; }

		string GetLocalId();
		void Visit(Action<IModelElement> action);
		void ValidateElement(IErrorReporter errorReporter);
		void BuildElementIndexes(IModel model, IModelElement parent);
		void MergeItem(IModelElement rightItem, IErrorReporter errorReporter);
		bool Diff(IModelElement element, IErrorReporter errorReporter);
		StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel);
		StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel);
		IModelElement EssentialDeserializeFromString(string data);
	}

	/// <summary>
	/// The root element of a model.
	/// </summary>
	public interface IModel : IModelElement
	{
		void BuildModelIndexes();
		bool ValidateModel(IErrorReporter errorReporter);
		bool MergeModel(IModel rightModel, IErrorReporter errorReporter);
	}

	/// <summary>
	/// An element whose id is unique across its whole model.
	/// </summary>
	public interface IHasGlobalId
	{
		string GetGlobalId();
	}

	/// <summary>
	/// Base of the root elements of models.
	/// </summary>
	[Serializable]
	public abstract class Model : ModelElement, IModel
	{
		public abstract void BuildModelIndexes();
		public abstract bool ValidateModel(IErrorReporter errorReporter);
		public abstract bool MergeModel(IModel rightModel, IErrorReporter errorReporter);
	}
}
