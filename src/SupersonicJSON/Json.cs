/*
 * Converts between JSON text and plain .NET objects. Serialize hands the value to JsonWriter,
 * which walks it recursively and appends text to one StringBuilder. Deserialize hands the text to
 * JsonReader, a recursive-descent parser over a StringReader, which yields Dictionary<string,
 * object>, List<object>, string, long, double, bool or null. Inside the reader, NextToken only
 * peeks at opening brackets, quotes, colons and number starts, leaving the matching Parse method
 * to consume them, while it consumes closing brackets and commas itself; every parse step relies
 * on that split.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
namespace SupersonicJSON
{
    public static partial class Json
    {
        // a interface for converting objects to json string and vice versa.
        public static object Deserialize(string json)
        {
            // A null input returns null without building a reader; an empty string reaches
            // ReadRoot, where NextToken sees end of input and the result is null as well.
            if (json == null)
            {
                return null;
            }
            return JsonReader.ReadRoot(json);
        }
        
        /// <summary>
        /// Each call creates its own JsonWriter, so no builder state is shared between calls.
        /// </summary>
        public static string Serialize(object obj)
        {
            return JsonWriter.Encode(obj);
        }
        
        sealed partial class JsonWriter
        {
            /// <summary>
            /// Accumulates the output of one Encode call; every Serialize method appends here in
            /// traversal order.
            /// </summary>
            StringBuilder builder;
            JsonWriter()
            {
                builder = new StringBuilder();
            }
            
            public static string Encode(object value)
            {
                var instance = new JsonWriter();
                instance.SerializeValue(value);
                return instance.builder.ToString();
            }
            
            /// <summary>
            /// Dispatches on the runtime type. Strings are tested before the collection interfaces
            /// and lists before dictionaries, so an object implementing both IList and IDictionary
            /// is written as an array; anything unmatched falls through to SerializeOther.
            /// </summary>
            void SerializeValue(object value)
            {
                IList asList;
                IDictionary asDict;
                string asStr;
                if (value == null)
                {
                    builder.Append("null");
                }
                else if ((asStr = value as string) != null)
                {
                    SerializeString(asStr);
                }
                else if (value is bool)
                {
                    // bool.ToString gives True or False, so lowercasing yields the JSON literals
                    // true and false.
                    builder.Append(value.ToString().ToLower());
                }
                else if ((asList = value as IList) != null)
                {
                    SerializeArray(asList);
                }
                else if ((asDict = value as IDictionary) != null)
                {
                    SerializeObject(asDict);
                }
                else if (value is char)
                {
                    SerializeString(value.ToString());
                }
                else
                {
                    SerializeOther(value);
                }
            }
            
            void SerializeString(string str)
            {
                builder.Append('\"');
                int codepoint;
                char[] charArray = str.ToCharArray();
                foreach (char c in charArray)
                {
                    switch (c)
                    {
                        case '\"':
                        builder.Append("\\\"");
                        // continue skips the codepoint check below, so an escaped character is not
                        // also appended raw.
                        continue;
                        case '\\':
                        builder.Append("\\\\");
                        continue;
                        case '\b':
                        builder.Append("\\b");
                        continue;
                        case '\f':
                        builder.Append("\\f");
                        continue;
                        case '\n':
                        builder.Append("\\n");
                        continue;
                        case '\r':
                        builder.Append("\\r");
                        continue;
                        case '\t':
                        builder.Append("\\t");
                        continue;
                    }
                    codepoint = Convert.ToInt32(c);
                    if (codepoint >= 32 && codepoint <= 126)
                    {
                        builder.Append(c);
                    }
                    else
                    {
                        builder.Append("\\u" + Convert.ToString(codepoint, 16).PadLeft(4, '0'));
                    }
                }
                builder.Append('\"');
            }
            
            /// <summary>
            /// Numeric primitives and decimal are written with the invariant culture, so 1.5 stays
            /// 1.5 rather than 1,5 under a comma-decimal locale; every other type is written as the
            /// quoted result of its ToString.
            /// </summary>
            void SerializeOther(object value)
            {
                if (value is float || value is int || value is uint || value is long || value is double || value is sbyte || value is byte || value is short || value is ushort || value is ulong || value is decimal)
                {
                    builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    SerializeString(value.ToString());
                }
            }
        }
        
        /// <summary>
        /// Parses one JSON value from a string. The reader position is its only state: each Parse
        /// method is entered with its first character still unread, consumes its own text including
        /// any closing character, and leaves the next token for its caller.
        /// </summary>
        sealed class JsonReader : IDisposable
        {
            /// <summary>
            /// WHITESPACE lists what EatWhitespace skips between tokens; WORD_BREAK lists what ends
            /// a bare number or literal in NextWord, so the input 12, yields the word 12 and leaves
            /// the comma unread.
            /// </summary>
            const string WHITESPACE = " \t\n\r";
            const string WORD_BREAK = " \t\n\r{}[],:\"";
            
            /// <summary>
            /// NONE marks end of input or an unrecognised word; every parse method turns it into a
            /// null result.
            /// </summary>
            enum JsonToken
            {
                NONE,
                CURLY_OPEN,
                CURLY_CLOSE,
                SQUARED_OPEN,
                SQUARED_CLOSE,
                COLON,
                COMMA,
                STRING,
                NUMBER,
                TRUE,
                FALSE,
                NULL
            }
            
            StringReader reader;
            JsonReader(string json)
            {
                reader = new StringReader(json);
            }
            
            /// <summary>
            /// Parses only the first value, and any text after it is never read. The finally block
            /// disposes the StringReader even when parsing throws.
            /// </summary>
            public static object ReadRoot(string json)
            {
                var instance = new JsonReader(json);
                try
                {
                    return instance.ParseValue();
                }
                finally
                {
                    ((IDisposable)instance).Dispose();
                }
            }
            
            public void Dispose()
            {
                reader.Dispose();
                reader = null;
            }
            
            /// <summary>
            /// Returns null as soon as input ends or a key is not followed by a colon. Commas are
            /// skipped without checking where they appear, and a repeated key keeps its last value
            /// because the indexer overwrites.
            /// </summary>
            Dictionary<string, object> ParseObject()
            {
                Dictionary<string, object> table = new Dictionary<string, object>();
                // Consumes the '{' that NextToken only peeked at.
                reader.Read();
                while (true)
                {
                    string name;
                    JsonToken token;
                    switch (token = NextToken())
                    {
                        case JsonToken.NONE:
                        return null;
                        case JsonToken.CURLY_CLOSE:
                        return table;
                        case JsonToken.COMMA:
                        continue;
                        default:
                        // Any token other than end, '}' or ',' is taken as the start of a key;
                        // ParseString skips one character, expected to be the opening quote, and
                        // reads up to the closing one.
                        name = ParseString();
                        if (name == null)
                        {
                            return null;
                        }
                        if (NextToken() != JsonToken.COLON)
                        {
                            return null;
                        }
                        // NextToken only peeks at ':', so it is consumed here before the value is
                        // read.
                        reader.Read();
                        table[name] = ParseValue();
                        break;
                    }
                }
            }
            
            /// <summary>
            /// Elements go through ParseByToken with the token already peeked, so it is not read
            /// twice, and a literal null is added as a null element. Reaching end of input before
            /// ']' returns null for the whole array.
            /// </summary>
            List<object> ParseArray()
            {
                List<object> array = new List<object>();
                reader.Read();
                bool parsing = true;
                while (parsing)
                {
                    JsonToken token = NextToken();
                    switch (token)
                    {
                        case JsonToken.NONE:
                        break;
                        case JsonToken.COMMA:
                        continue;
                        case JsonToken.SQUARED_CLOSE:
                        // NextToken has already consumed ']', so ending the loop is enough.
                        parsing = false;
                        continue;
                        default:
                        object value = ParseByToken(token);
                        array.Add(value);
                        continue;
                    }
                    // Reached only from the NONE case, whose break leaves the switch but not the
                    // loop.
                    return null;
                }
                return array;
            }
            
            object ParseValue()
            {
                JsonToken token = NextToken();
                return ParseByToken(token);
            }
            
            /// <summary>
            /// Maps a peeked token to its value; COLON, COMMA, closing brackets and NONE all yield
            /// null, the same result as a JSON null.
            /// </summary>
            object ParseByToken(JsonToken token)
            {
                switch (token)
                {
                    case JsonToken.STRING:
                    return ParseString();
                    case JsonToken.NUMBER:
                    return ParseNumber();
                    case JsonToken.CURLY_OPEN:
                    return ParseObject();
                    case JsonToken.SQUARED_OPEN:
                    return ParseArray();
                    case JsonToken.TRUE:
                    return true;
                    case JsonToken.FALSE:
                    return false;
                    case JsonToken.NULL:
                    return null;
                    default:
                    return null;
                }
            }
            
            /// <summary>
            /// Skips the opening quote, then appends characters until the closing quote. End of
            /// input before the closing quote returns what was read so far, and a backslash at the
            /// very end is dropped.
            /// </summary>
            string ParseString()
            {
                StringBuilder text = new StringBuilder();
                reader.Read();
                char c;
                bool parsing = true;
                while (parsing)
                {
                    if (reader.Peek() == -1)
                    {
                        parsing = false;
                        break;
                    }
                    c = GetChar();
                    switch (c)
                    {
                        case '\"':
                        parsing = false;
                        break;
                        case '\\':
                        if (reader.Peek() == -1)
                        {
                            parsing = false;
                            break;
                        }
                        c = GetChar();
                        switch (c)
                        {
                            case '\"':
                            case '/':
                            case '\\':
                            text.Append(c);
                            break;
                            case 'b':
                            text.Append('\b');
                            break;
                            case 'f':
                            text.Append('\f');
                            break;
                            case 'n':
                            text.Append('\n');
                            break;
                            case 'r':
                            text.Append('\r');
                            break;
                            case 't':
                            text.Append('\t');
                            break;
                            case 'u':
                            StringBuilder hex = new StringBuilder();
                            for (int i = 0; i < 4; i++)
                            {
                                hex.Append(GetChar());
                            }
                            text.Append((char)Convert.ToInt32(hex.ToString(), 16));
                            break;
                        }
                        break;
                        default:
                        text.Append(c);
                        break;
                    }
                }
                return text.ToString();
            }
            
            /// <summary>
            /// A word with no '.' or exponent becomes a long, otherwise a double. Text that fails to parse
            /// yields 0 of that type.
            /// </summary>
            object ParseNumber()
            {
                string number = NextWord();
                long parsedInt;
                // For example 42 becomes long 42 while 4e2 becomes double 400; 9999999999999999999
                // has no '.' or exponent, overflows long and so gives 0.
                if (number.IndexOfAny(new char[] { '.', 'e', 'E' }) == -1)
                {
                    long.TryParse(number, out parsedInt);
                    return parsedInt;
                }
                double parsedDouble;
                // The invariant culture keeps '.' as the decimal separator whatever the current
                // locale.
                double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedDouble);
                return parsedDouble;
            }
            
            /// <summary>
            /// Stops at the first non-whitespace character or at end of input, leaving the reader
            /// on that character.
            /// </summary>
            void EatWhitespace()
            {
                while (reader.Peek() != -1 && WHITESPACE.IndexOf(PeekChar()) != -1)
                {
                    reader.Read();
                    if (reader.Peek() == -1)
                    {
                        break;
                    }
                }
            }
            
            /// <summary>
            /// At end of input Peek and Read return -1, which Convert.ToChar rejects with an
            /// OverflowException.
            /// </summary>
            char PeekChar()
            {
                return Convert.ToChar(reader.Peek());
            }
            
            char GetChar()
            {
                return Convert.ToChar(reader.Read());
            }
            
            /// <summary>
            /// Collects characters up to, but not including, the next WORD_BREAK character or end
            /// of input; the break character stays unread.
            /// </summary>
            string NextWord()
            {
                StringBuilder word = new StringBuilder();
                while (WORD_BREAK.IndexOf(PeekChar()) == -1)
                {
                    word.Append(GetChar());
                    if (reader.Peek() == -1)
                    {
                        break;
                    }
                }
                return word.ToString();
            }
            
            /// <summary>
            /// Skips whitespace, then classifies the next character. Opening brackets, quotes,
            /// colons and number starts are only peeked so the matching Parse method can read them;
            /// closing brackets and commas are consumed here.
            /// </summary>
            JsonToken NextToken()
            {
                EatWhitespace();
                if (reader.Peek() == -1)
                {
                    return JsonToken.NONE;
                }
                switch (PeekChar())
                {
                    case '{':
                    return JsonToken.CURLY_OPEN;
                    case '}':
                    reader.Read();
                    return JsonToken.CURLY_CLOSE;
                    case '[':
                    return JsonToken.SQUARED_OPEN;
                    case ']':
                    reader.Read();
                    return JsonToken.SQUARED_CLOSE;
                    case ',':
                    reader.Read();
                    return JsonToken.COMMA;
                    case '\"':
                    return JsonToken.STRING;
                    case ':':
                    return JsonToken.COLON;
                    case '-':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    return JsonToken.NUMBER;
                }
                // Anything else is read as a bare word: true, false and null match only exactly
                // and case-sensitively, so True or nul gives NONE, and the word is consumed either
                // way.
                string word = NextWord();
                switch (word)
                {
                    case "false":
                    return JsonToken.FALSE;
                    case "true":
                    return JsonToken.TRUE;
                    case "null":
                    return JsonToken.NULL;
                }
                return JsonToken.NONE;
            }
        }
    }
}
