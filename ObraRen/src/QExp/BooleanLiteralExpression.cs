/*
 * Models a boolean literal in an expression tree. It keeps the literal's raw text in StringValue
 * and parses it into Value each time Value is read. Setters raise change notifications only when
 * the value actually changes. Equality, hashing, merge and diff look only at StringValue and the
 * inherited Type, never at Id. File I/O goes through DeserializeFile and SerializeFile, which pick
 * a per-format helper. The essential text format is written by EssentialSerialize, which calls
 * Visit, which calls EssentialSerializeElement, and it is read back through the base Expression
 * record parser.
 */
namespace ObraRen.QExp
{
  using System;
  using System.Runtime.Serialization;
  using System.Linq;

  [System.Serializable]
  [DataContract]
  [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
  public class BooleanLiteralExpression : Expression
  {
    private Guid _id;

    public BooleanLiteralExpression()
    {
    }

    [DataMember(Order = 1)]
    [YamlDotNet.RepresentationModel.YamlIgnoreAttribute]
    public override Guid Id
    {
      get
      {
        return this._id;
      }
      set
      {
        // object.Equals boxes both Guids and compares their values, so assigning the same Id again
        // raises no notification.
        if (!object.Equals(this._id, value))
        {
          this._id = value;
          this.OnPropertyChanged("Id");
        }
      }
    }

    private string _StringValue;

    [DataMember(Order = 2)]
    public string StringValue
    {
      get
      {
        return this._StringValue;
      }
      set
      {
        // object.Equals copes with a null on either side, so going from null to a string, or back
        // to null, still counts as a change.
        if (!object.Equals(this._StringValue, value))
        {
          this._StringValue = value;
          this.OnPropertyChanged("StringValue");
        }
      }
    }

    private string DebuggerDisplay
    {
      get
      {
        // With StringValue "true" the debugger shows BooleanLiteralExpression: "True", because
        // ToString quotes the parsed Value.
        return string.Format("BooleanLiteralExpression: {0}", ToString());
      }
    }

    /// <summary>
    /// The node has no children, so the action runs exactly once, on this element.
    /// </summary>
    public override void Visit(System.Action<Evvidor.Onion.IModelElement> action)
    {
      if (action == null)
      {
        throw new ArgumentNullException("action");
      }

      action(this);
    }

    public bool Value
    {
      get
      {
        // bool.TryParse ignores case and surrounding whitespace. " TRUE " reads as true, while
        // null, "" or "yes" fail to parse and leave the default false.
        var value = false;
        bool.TryParse(StringValue, out value);
        return value;
      }
    }

    /// <summary>
    /// The id comes from the parsed value, not from Id. Every literal whose text parses to true
    /// shares the local id "True" in quotes, and every other literal gets "False" in quotes.
    /// </summary>
    public override string GetLocalId()
    {
      return this.ToString();
    }

    public string GetGlobalId()
    {
      return this.GetLocalId();
    }

    public override void ValidateElement(Evvidor.Onion.Validation.IErrorReporter errorReporter)
    {
      if (errorReporter == null)
      {
        throw new ArgumentNullException("errorReporter");
      }

      // Only a null or empty StringValue is reported. Non-empty text that does not parse, such as
      // "yes", passes this check even though Value reads it as false.
      var globalId = this.GetGlobalId();
      if (string.IsNullOrEmpty(this.StringValue))
      {
        errorReporter.ReportError(Evvidor.Onion.Validation.ErrorType.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "StringValue is mandatory in BooleanLiteralExpression: {0} but has no value.", globalId), this, globalId);
      }
    }

    public override void BuildElementIndexes(Evvidor.Onion.IModel model, Evvidor.Onion.IModelElement parent)
    {
      // There are no child elements to index, so this only records the owning model and the
      // parent.
      this.Model = model;
      this.ContainerModelElement = parent;
    }

    public override void MergeItem(Evvidor.Onion.IModelElement rightItem, Evvidor.Onion.Validation.IErrorReporter errorReporter)
    {
      if (errorReporter == null)
      {
        throw new ArgumentNullException("errorReporter");
      }

      // If the right item is not a BooleanLiteralExpression, the merge returns and changes
      // nothing. Id is never merged.
      var typedRightItem = rightItem as BooleanLiteralExpression;
      if (typedRightItem == null)
      {
        return;
      }

      // Both fields are merged with the ErrorOnMismatch strategy, with StringValue first and Type
      // second.
      this.StringValue = Evvidor.Onion.MergeUtils.Merge(this.StringValue, typedRightItem.StringValue, Evvidor.Onion.EMergeStrategy.ErrorOnMismatch);

      this.Type = Evvidor.Onion.MergeUtils.Merge(this.Type, typedRightItem.Type, Evvidor.Onion.EMergeStrategy.ErrorOnMismatch);
    }

    /// <summary>
    /// Auto is first resolved from the file name. Essential and any unlisted format fall
    /// back to the essential text reader. With a reporter, any failure is reported and null is
    /// returned; without one, the exception is rethrown.
    /// </summary>
    public static BooleanLiteralExpression DeserializeFile(string fileName, Evvidor.Onion.ESerializationFormat serializationFormat, Evvidor.Onion.Validation.IErrorReporter errorReporter)
    {
      try
      {
        if (serializationFormat == Evvidor.Onion.ESerializationFormat.Auto)
        {
          // The resolved format replaces the argument, so the switch below sees the concrete
          // format.
          serializationFormat = Evvidor.Onion.SerializationUtil.ResolveSerializationFormatFor(fileName);
        }

        switch (serializationFormat)
        {
          case Evvidor.Onion.ESerializationFormat.Xml:
            {
              return BooleanLiteralExpression.XmlDeserialize(fileName);
            }
          case Evvidor.Onion.ESerializationFormat.Json:
            {
              return BooleanLiteralExpression.JsonDeserialize(fileName);
            }
          case Evvidor.Onion.ESerializationFormat.Yaml:
            {
              return BooleanLiteralExpression.YamlDeserialize(fileName);
            }
          case Evvidor.Onion.ESerializationFormat.Binary:
            {
              return BooleanLiteralExpression.BinaryDeserialize(fileName);
            }
          case Evvidor.Onion.ESerializationFormat.XmlGzip:
            {
              return BooleanLiteralExpression.XmlGzipDeserialize(fileName);
            }
          case Evvidor.Onion.ESerializationFormat.EssentialGzip:
            {
              return BooleanLiteralExpression.EssentialGzipDeserialize(fileName);
            }
          case Evvidor.Onion.ESerializationFormat.EssentialGzipBase64:
            {
              return BooleanLiteralExpression.EssentialGzipBase64Deserialize(fileName);
            }
          case Evvidor.Onion.ESerializationFormat.Auto:
          // Reached if resolution still yields Auto, which is then read the same way as Essential.
          case Evvidor.Onion.ESerializationFormat.Essential:
            {
              return BooleanLiteralExpression.EssentialDeserialize(fileName);
            }
        }

        // Reached for any format the switch does not list.
        return BooleanLiteralExpression.EssentialDeserialize(fileName);
      }
      catch (Exception ex)
      {
        if (errorReporter != null)
        {
          errorReporter.ReportError(Evvidor.Onion.Validation.ErrorType.Error, ex.Message, null, null);
          return null;
        }
        else
        {
          // A bare throw rethrows the exception with its original stack trace.
          throw;
        }
      }
    }

    public void SerializeFile(string fileName, Evvidor.Onion.ESerializationFormat serializationFormat, Evvidor.Onion.Validation.IErrorReporter errorReporter)
    {
      try
      {
        if (serializationFormat == Evvidor.Onion.ESerializationFormat.Auto)
        {
          // Resolved the same way as in DeserializeFile, so saving and loading under one file name
          // agree on the format.
          serializationFormat = Evvidor.Onion.SerializationUtil.ResolveSerializationFormatFor(fileName);
        }

        switch (serializationFormat)
        {
          case Evvidor.Onion.ESerializationFormat.Xml:
            {
              base.XmlSerialize(fileName);
              break;
            }
          case Evvidor.Onion.ESerializationFormat.Json:
            {
              this.JsonSerialize(fileName);
              break;
            }
          case Evvidor.Onion.ESerializationFormat.Yaml:
            {
              base.YamlSerialize(fileName);
              break;
            }
          case Evvidor.Onion.ESerializationFormat.Binary:
            {
              this.BinarySerialize(fileName);
              break;
            }
          case Evvidor.Onion.ESerializationFormat.XmlGzip:
            {
              base.XmlGzipSerialize(fileName);
              break;
            }
          case Evvidor.Onion.ESerializationFormat.EssentialGzip:
            {
              this.EssentialGzipSerialize(fileName);
              break;
            }
          case Evvidor.Onion.ESerializationFormat.EssentialGzipBase64:
            {
              this.EssentialGzipBase64Serialize(fileName);
              break;
            }
          case Evvidor.Onion.ESerializationFormat.Auto:
          case Evvidor.Onion.ESerializationFormat.Essential:
            {
              this.EssentialSerialize(fileName);
              break;
            }
          // These formats are accepted but nothing is written. Any format the switch does not list
          // also writes nothing, because there is no default case.
          case Evvidor.Onion.ESerializationFormat.OfflineHelp:
          case Evvidor.Onion.ESerializationFormat.HtmlPropertyTable:
          case Evvidor.Onion.ESerializationFormat.ExcelStructure:
            {
              break;
            }
        }
      }
      catch (Exception ex)
      {
        if (errorReporter != null)
        {
          // Unlike DeserializeFile there is no return value, so a caller only learns of a failure
          // through the reporter.
          errorReporter.ReportError(Evvidor.Onion.Validation.ErrorType.Error, ex.Message, null, null);
        }
        else
        {
          throw;
        }
      }
    }

    public new static BooleanLiteralExpression XmlDeserialize(System.IO.Stream st)
    {
      return Evvidor.Onion.ModelElement.XmlDeserialize<BooleanLiteralExpression>(st);
    }

    public new static BooleanLiteralExpression XmlDeserialize(string fileName)
    {
      return Evvidor.Onion.ModelElement.XmlDeserialize<BooleanLiteralExpression>(fileName);
    }

    public static BooleanLiteralExpression XmlGzipDeserialize(string fileName)
    {
      // The file stream is opened first and decompressed second, so the usings dispose them in
      // reverse order.
      using (var fs = System.IO.File.OpenRead(fileName))
      {
        using (var st = Evvidor.Onion.SerializationUtil.UnGzip(fs))
        {
          return BooleanLiteralExpression.XmlDeserialize(st);
        }
      }
    }

    public new void BinarySerialize(System.IO.Stream st)
    {
      base.BinarySerialize<BooleanLiteralExpression>(st);
    }

    public new static BooleanLiteralExpression BinaryDeserialize(System.IO.Stream st)
    {
      return Evvidor.Onion.ModelElement.BinaryDeserialize<BooleanLiteralExpression>(st);
    }

    public new void BinarySerialize(string fileName)
    {
      base.BinarySerialize<BooleanLiteralExpression>(fileName);
    }

    public new static BooleanLiteralExpression BinaryDeserialize(string fileName)
    {
      return Evvidor.Onion.ModelElement.BinaryDeserialize<BooleanLiteralExpression>(fileName);
    }

    public new static BooleanLiteralExpression YamlDeserializeFromString(string payload)
    {
      return Evvidor.Onion.ModelElement.YamlDeserializeFromString<BooleanLiteralExpression>(payload);
    }

    public new static BooleanLiteralExpression YamlDeserialize(string fileName)
    {
      // The whole file is read into memory before it is parsed.
      return Evvidor.Onion.ModelElement.YamlDeserializeFromString<BooleanLiteralExpression>(System.IO.File.ReadAllText(fileName));
    }

    public new static BooleanLiteralExpression JsonDeserializeFromString(string payload)
    {
      return Evvidor.Onion.ModelElement.YamlDeserializeFromString<BooleanLiteralExpression>(payload);
    }

    public new static BooleanLiteralExpression JsonDeserialize(string fileName)
    {
      // The whole file is read as text and handed to the string overload.
      return BooleanLiteralExpression.JsonDeserializeFromString(System.IO.File.ReadAllText(fileName));
    }

    public new void JsonSerialize(string fileName)
    {
      // The text comes from the base class JsonSerialize and replaces any existing file.
      System.IO.File.WriteAllText(fileName, base.JsonSerialize());
    }

    /// <summary>
    /// Only StringValue and Type feed the hash; Id does not. Two elements that differ only in Id
    /// therefore hash alike, as Equals and == count them as equal. A null member is replaced by a
    /// fixed constant before it is multiplied and XORed in.
    /// </summary>
    public override int GetHashCode()
    {
      // Each member is multiplied by a prime and XORed in. When StringValue is null, 7907 * 7919
      // stands in for its hash.
      var hash = 1;
      hash = hash ^ (((this.StringValue != null) ? this.StringValue.GetHashCode() : 7907) * 7919);
      hash = hash ^ (((this.Type != null) ? this.Type.GetHashCode() : 7883) * 7901);
      return hash;
    }

    /// <summary>
    /// Covers the same two members as GetHashCode but with different primes, so the two hashes of
    /// one element generally differ.
    /// </summary>
    public int GetDataHashCode()
    {
      var hash = 1;
      hash = hash ^ (((this.StringValue != null) ? this.StringValue.GetHashCode() : 7877) * 7879);
      hash = hash ^ (((this.Type != null) ? this.Type.GetHashCode() : 7867) * 7873);
      return hash;
    }

    /// <summary>
    /// Equal when of the same type with the same StringValue and Type, whatever the Id.
    /// </summary>
    public override bool Equals(object obj)
    {
      // Requiring the exact runtime type means a subclass instance is never equal to a plain
      // BooleanLiteralExpression, even if the fields match.
      return obj is BooleanLiteralExpression other && GetType() == other.GetType() && this.StringValue == other.StringValue && this.Type == other.Type;
    }

    /// <summary>
    /// Two nulls are equal and one null is unequal. Otherwise the instance Equals decides.
    /// </summary>
    public static bool Equals(object obj1, object obj2)
    {
      // The parameters are typed object, so == here compares references and never calls the
      // overloaded operator, which prevents infinite recursion.
      if (obj1 == null && obj2 == null)
      {
        return true;
      }

      if (obj1 == null || obj2 == null)
      {
        return false;
      }

      // The call is virtual, so the runtime type of obj1 decides which override runs.
      return obj1.Equals(obj2);
    }

    /// <summary>
    /// Both operators use the static Equals, so null == null is true and null compared with an
    /// instance is false.
    /// </summary>
    public static bool operator ==(BooleanLiteralExpression obj1, BooleanLiteralExpression obj2)
    {
      return BooleanLiteralExpression.Equals(obj1, obj2);
    }

    public static bool operator !=(BooleanLiteralExpression obj1, BooleanLiteralExpression obj2)
    {
      return !BooleanLiteralExpression.Equals(obj1, obj2);
    }

    public override bool Diff(Evvidor.Onion.IModelElement element, Evvidor.Onion.Validation.IErrorReporter errorReporter)
    {
      // If the right side is not a BooleanLiteralExpression, the mismatch is reported and the
      // result is false without comparing any fields.
      var rightItem = element as BooleanLiteralExpression;
      if (rightItem == null)
      {
        Evvidor.Onion.DiffUtil.ReportRightNull(this, errorReporter);
        return false;
      }

      var areEqual = true;

      // &= does not short-circuit, so Type is still compared and reported after StringValue has
      // differed. Id is not compared.
      areEqual &= Evvidor.Onion.DiffUtil.Diff(this, "StringValue", this.StringValue, rightItem.StringValue, errorReporter);

      areEqual &= Evvidor.Onion.DiffUtil.Diff(this, "Type", this.Type, rightItem.Type, errorReporter);

      return areEqual;
    }

    public override System.Text.StringBuilder EssentialSerialize(System.Text.StringBuilder sb, int indentLevel)
    {
      // Visit passes only this element, so exactly one record is written.
      this.Visit((Evvidor.Onion.IModelElement modelElement) =>
        {
          modelElement.EssentialSerializeElement(sb, indentLevel);
        });

      return sb;
    }

    public override System.Text.StringBuilder EssentialSerializeElement(System.Text.StringBuilder sb, int indentLevel)
    {
      if (sb == null)
      {
        throw new ArgumentNullException("sb");
      }

      // The post-increment builds the header indentation from the incoming level and then indents
      // the fields one level deeper. At level 0 the header and braces have no tabs and each field
      // gets one.
      string indentation = new string('\t', indentLevel++);
      sb.AppendFormat("{0}{1} {2}\n", indentation, "BooleanLiteralExpression", Evvidor.Onion.SerializationUtil.GetUniqueSerialId(this));
      sb.AppendFormat("{0}{1}\n", indentation, "{");
      // The fields are written in the order Id, StringValue, Type.
      Evvidor.Onion.SerializationUtil.EssentialSerialize("Id", this.Id.ToString(), sb, indentLevel);
      Evvidor.Onion.SerializationUtil.EssentialSerialize("StringValue", this.StringValue, sb, indentLevel);
      Evvidor.Onion.SerializationUtil.EssentialSerialize("Type", this.Type, sb, indentLevel);
      sb.AppendFormat("{0}{1}\n", indentation, "}");

      return sb;
    }

    public string EssentialSerialize()
    {
      // Starts with an empty builder at level 0 and returns only this element's text.
      return this.EssentialSerialize(new System.Text.StringBuilder(), 0).ToString();
    }

    public string EssentialSerialize(int indentLevel)
    {
      return this.EssentialSerialize(new System.Text.StringBuilder(), indentLevel).ToString();
    }

    public void EssentialSerialize(System.IO.Stream st)
    {
      // The text is written as UTF-8. Disposing the writer also disposes the stream it was given.
      using (var sw = new System.IO.StreamWriter(st, System.Text.Encoding.UTF8))
      {
        sw.Write(this.EssentialSerialize(new System.Text.StringBuilder(), 0).ToString());
      }
    }

    public void EssentialSerialize(string fileName)
    {
      using (var fs = System.IO.File.Create(fileName))
      {
        // File.Create truncates any existing file before writing.
        this.EssentialSerialize(fs);
      }
    }

    public void EssentialGzipSerialize(string fileName)
    {
      using (var fs = System.IO.File.Create(fileName))
      {
        // The essential text passes through the compressing stream from SerializationUtil before
        // it reaches the file.
        using (var st = Evvidor.Onion.SerializationUtil.Gzip(fs))
        {
          this.EssentialSerialize(st);
        }
      }
    }

    public void EssentialGzipBase64Serialize(string filename)
    {
      using (var ms = new System.IO.MemoryStream())
      {
        using (var st = Evvidor.Onion.SerializationUtil.Gzip(ms))
        {
          this.EssentialSerialize(st);
        }

        // The array is taken after the compressing stream has been disposed. MemoryStream.ToArray
        // still returns the bytes even if that disposal closed ms. The file holds only the Base64
        // text.
        System.IO.File.WriteAllText(filename, System.Convert.ToBase64String(ms.ToArray()));
      }
    }

    public override Evvidor.Onion.IModelElement EssentialDeserializeFromString(string data)
    {
      return BooleanLiteralExpression.EssentialDeserializeString(data);
    }

    public static BooleanLiteralExpression EssentialDeserializeString(string payload)
    {
      // Parses the payload into records keyed by serialization id.
      var items = Expression.DeserializeModelItems(payload);
      // The root is the first record written.
      var mainItem = items.Values.Where(it => it.Element is BooleanLiteralExpression).First();
      // Reference resolution starts from the chosen record's serialization id and looks up the
      // other records in the same map.
      return Expression.ResolveEssentialReferencesForBooleanLiteralExpression(mainItem.SerializationId, items);
    }

    public static BooleanLiteralExpression EssentialDeserialize(System.IO.Stream st)
    {
      using (var sr = new System.IO.StreamReader(st, System.Text.Encoding.UTF8))
      {
        // A temporary instance is created only to reach the instance method
        // EssentialDeserializeFromString. The as cast yields null if that method returns some
        // other element type.
        return new BooleanLiteralExpression().EssentialDeserializeFromString(sr.ReadToEnd()) as BooleanLiteralExpression;
      }
    }

    public static BooleanLiteralExpression EssentialDeserialize(string fileName)
    {
      using (var fs = System.IO.File.OpenRead(fileName))
      {
        // Delegates to the stream overload, which reads the file as UTF-8.
        return BooleanLiteralExpression.EssentialDeserialize(fs);
      }
    }

    public static BooleanLiteralExpression EssentialGzipDeserialize(string fileName)
    {
      using (var fs = System.IO.File.OpenRead(fileName))
      {
        using (var st = Evvidor.Onion.SerializationUtil.UnGzip(fs))
        {
          // The file is decompressed before the UTF-8 text is read, mirroring
          // EssentialGzipSerialize.
          return BooleanLiteralExpression.EssentialDeserialize(st);
        }
      }
    }

    public static BooleanLiteralExpression EssentialGzipBase64Deserialize(string fileName)
    {
      // Decoding and decompressing yield a string, so this goes straight to the string parser and
      // skips the stream overloads.
      return BooleanLiteralExpression.EssentialDeserializeString(Evvidor.Onion.SerializationUtil.UnB64GzipAsString(System.IO.File.ReadAllText(fileName)));
    }

    public override string ToString()
    {
      // The output depends only on the parsed Value, so StringValue "TRUE" and "true" both print
      // as "True" in quotes and anything unparseable prints as "False" in quotes.
      return string.Format("\"{0}\"", this.Value);
    }
  }
}
