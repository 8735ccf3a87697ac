namespace Evvidor.Onion
{
	/// <summary>
	/// The formats a model is written in. Auto takes the format from the file name; the formats
	/// no model writes each keep a value of their own, as they stand beside each other in switches.
	/// </summary>
	public enum ESerializationFormat
	{
		Auto = 0,
		Essential = 1,
		Xml = 2,
		XmlGzip = 3,
		Json = 4,
		Yaml = 5,
		Binary = 6,
		EssentialGzip = 7,
		EssentialGzipBase64 = 8,

		// Other formats, each a case of its own.
		Bmp = 40,
		Csv,
		CsvDynamic,
		Custom,
		Dxf,
		EssentialSingleLine,
		ExcelStructure,
		FlashXml,
		GoXml,
		HtmlForm,
		HtmlPropertyTable,
		Jpg,
		OfflineHelp,
		Png,
		ProtoBuf,
		ProtoBufGzip,
		ProtoBufGzipBase64,
		Svg,
		Yuml,
	}
}
