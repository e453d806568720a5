using System.Collections;
namespace SupersonicJSON
{
    public static partial class Json
    {
        sealed partial class JsonWriter
        {
            void SerializeArray(IList anArray)
            {
                builder.Append('[');
                bool first = true;
                foreach (object obj in anArray)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    SerializeValue(obj);
                    first = false;
                }
                builder.Append(']');
            }
            
            void SerializeObject(IDictionary obj)
            {
                builder.Append('{');
                bool first = true;
                foreach (object e in obj.Keys)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    SerializeString(e.ToString());
                    builder.Append(':');
                    SerializeValue(obj[e]);
                    first = false;
                }
                builder.Append('}');
            }
        }
    }
}
