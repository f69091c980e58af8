/*
 * Holds descriptive metadata for an asset as data-contract properties and turns itself into JSON
 * text through ToString. Because the class and each property carry the serializer attributes,
 * every property listed here appears in that output.
 */
namespace Providers
{
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Runtime.Serialization;


    /// <summary>
    /// Only members marked DataMember are serialized, and the empty constructor leaves unset
    /// strings null.
    /// </summary>
    [DataContract]
    public class CachedMetaData
    {
        public CachedMetaData() {
        }
      [DataMember]
        public  string AssetType { get; set; }
      [DataMember]
       public string AssetSubType { get; set; }
      [DataMember]
        public string Title { get; set; }
      [DataMember]
        public double CoreVersion { get; set; }
      [DataMember]
        public int NumPages { get; set; }
      [DataMember]
        public  string PageDimensions { get; set; }
    [DataMember]
        public string PageSizeName { get; set; }
      [DataMember]
        public int PageOrientation { get; set; }
      [DataMember]
        public double PageWidth { get; set; }
      [DataMember]
        public double PageHeight { get; set; }
      [DataMember]
        // TEMPLATES:
        public string Template_Sided { get; set; }
      [DataMember]
        public string Template_Folds { get; set; }
      [DataMember]
        public string Template_Industry { get; set; }
      [DataMember]
        public string Template_Type { get; set; }

        public override string ToString() {

            // A new serializer is built on each call, so calls share no state.
            DataContractJsonSerializer jsonFormatter = new DataContractJsonSerializer(typeof(CachedMetaData));

            MemoryStream formattedContent = new MemoryStream();
           
            jsonFormatter.WriteObject(formattedContent, this);

            // ToArray copies only the bytes written, not the stream's spare capacity, before they
            // are decoded as UTF-8.
            string result = Encoding.UTF8.GetString(formattedContent.ToArray());

            formattedContent.Close();

            return result;
        }

	}
}
