namespace Evvidor.Onion
{
	/// <summary>
	/// The formats a model is written in. Names of one format are aliases of one value; the
	/// names that ask for the format to be taken from the file name, and the formats no model
	/// writes, each keep a value of their own, as they stand beside each other in switches.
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

		essential = Essential,
		EssentialDeserialize = Essential,
		xml = Xml,
		XmlDeserialize = Xml,
		XmlGZip = XmlGzip,
		GzipXml = XmlGzip,
		XmlGzipped = XmlGzip,
		xmlgzip = XmlGzip,
		XmlGzipDeserialize = XmlGzip,
		json = Json,
		JsonDeserialize = Json,
		yaml = Yaml,
		YamlDeserialize = Yaml,
		binary = Binary,
		BinaryDeserialize = Binary,
		XmlBinary = Binary,
		EssentialGZip = EssentialGzip,
		EssentialGzipped = EssentialGzip,
		essentialgzip = EssentialGzip,
		EssentialGzipDeserialize = EssentialGzip,
		EssentialGzipB64 = EssentialGzipBase64,
		EssentialGZipB64 = EssentialGzipBase64,
		EssentialGZipBase64 = EssentialGzipBase64,
		EssentialBase64Gzip = EssentialGzipBase64,
		essentialgzipb64 = EssentialGzipBase64,
		EssentialGzipBase64Deserialize = EssentialGzipBase64,

		// Names each class reads as 'take the format from the file name' or as 'Essential', and
		// that stand beside Auto, Essential and each other as cases of one switch.
		Auto3 = 20,
		AutoDetect,
		AutoResolveByExtension,
		AutoResolveFromFileName,
		Automatic,
		Detect,
		FromExtension,
		UseFileExtions,
		Default,
		Standard,
		Undefined,
		Unknown,
		Unspecified,

		// Other formats, each a case of its own.
		Bmp = 40,
		Csv,
		CsvDynamic,
		Custom,
		Deployment,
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
