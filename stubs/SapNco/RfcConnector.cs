// Replacement for the SAP .NET Connector (SAP.Middleware.Connector), written from SAPAddin's calls
// alone and holding only the members that it calls. Invoke sends the function's name and every
// value, structure and table set on it as one line of JSON over TCP to AppServerHost, port
// 3300 + SystemNumber, reads one line of reply and puts its exports, structures and tables into the
// function. Values travel as text. No logon, no pooling and no metadata.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SAP.Middleware.Connector
{
    public class RfcConfigParameters : Dictionary<string, string>
    {
        public const string Name = "Name";
        public const string AppServerHost = "AppServerHost";
        public const string SystemNumber = "SystemNumber";
        public const string User = "User";
        public const string Password = "Password";
        public const string Client = "Client";
        public const string Language = "Language";
        public const string PoolSize = "PoolSize";
        public const string PeakConnectionsLimit = "PeakConnectionsLimit";
        public const string IdleTimeout = "IdleTimeout";
    }

    public static class RfcDestinationManager
    {
        /// <summary>
        /// Every call here builds a new destination and checks no parameter, and User, Password,
        /// Client and Language are never sent anywhere, whereas the SAP connector uses them to log
        /// on to the system.
        /// </summary>
        public static RfcDestination GetDestination(RfcConfigParameters parameters)
        {
            return new RfcDestination(parameters);
        }
    }

    public class RfcDestination
    {
        private readonly RfcConfigParameters parameters;

        internal RfcDestination(RfcConfigParameters parameters)
        {
            this.parameters = parameters;
            Repository = new RfcRepository();
        }

        public RfcRepository Repository { get; private set; }

        // One call: sends the request line and returns the values of the reply.
        internal JObject Call(string function, JObject values)
        {
            string host = parameters[RfcConfigParameters.AppServerHost];
            int port = 3300 + int.Parse(parameters[RfcConfigParameters.SystemNumber], CultureInfo.InvariantCulture);
            TcpClient client;
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException ex)
            {
                throw new Exception(string.Format("cannot reach SAP at {0}:{1}: {2}", host, port, ex.Message));
            }
            using (client)
            {
                var encoding = new UTF8Encoding(false);
                var writer = new StreamWriter(client.GetStream(), encoding);
                var request = new JObject(new JProperty("function", function), new JProperty("values", values));
                writer.Write(request.ToString(Formatting.None) + "\n");
                writer.Flush();
                string line = new StreamReader(client.GetStream(), encoding).ReadLine();
                if (line == null)
                {
                    throw new Exception(string.Format("SAP at {0}:{1} closed the connection without a reply to {2}", host, port, function));
                }
                JObject reply = RfcText.Parse(line);
                if (reply["error"] != null)
                {
                    throw new Exception((string)reply["error"]);
                }
                return (JObject)reply["values"];
            }
        }
    }

    public class RfcRepository
    {
        internal RfcRepository()
        {
        }

        /// <summary>
        /// Any name is accepted here. The SAP connector reads the function's metadata from the
        /// system and fails at once for an unknown module. This stub fails only when Invoke gets
        /// the server's error reply.
        /// </summary>
        public IRfcFunction CreateFunction(string name)
        {
            return new RfcFunction(name);
        }
    }

    public interface IRfcStructure
    {
        void SetValue(string name, object value);
        string GetString(string name);
    }

    public interface IRfcTable
    {
        RfcTableMetadata Metadata { get; }
        int RowCount { get; }
        int CurrentIndex { get; set; }
        void Insert(IRfcStructure row);
        string GetString(string name);
        double GetDouble(string name);
        float GetFloat(string name);
    }

    public interface IRfcFunction
    {
        void SetValue(string name, object value);
        object GetValue(string name);
        string GetString(string name);
        double GetDouble(string name);
        IRfcStructure GetStructure(string name);
        IRfcStructure GetStructure(string name, bool flag);
        IRfcTable GetTable(string name);
        void Invoke(RfcDestination destination);
    }

    public class RfcTableMetadata
    {
        internal RfcTableMetadata()
        {
            LineType = new RfcLineType();
        }

        public RfcLineType LineType { get; private set; }
    }

    public class RfcLineType
    {
        internal RfcLineType()
        {
        }

        public IRfcStructure CreateStructure()
        {
            return new RfcStructure();
        }
    }

    // Text form of the values: a DateTime as yyyy-MM-dd, numbers in the invariant culture.
    internal static class RfcText
    {
        internal static string Format(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        // A field that was not set reads as "" and so as 0.
        internal static double ToDouble(string text)
        {
            return text == "" ? 0 : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // Dates stay text, as they travel.
        internal static JObject Parse(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }

    internal class RfcStructure : IRfcStructure
    {
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        public void SetValue(string name, object value)
        {
            fields[name] = RfcText.Format(value);
        }

        public string GetString(string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : "";
        }

        internal JObject ToJson()
        {
            var json = new JObject();
            foreach (var field in fields)
            {
                json[field.Key] = field.Value;
            }
            return json;
        }

        internal void Load(JObject json)
        {
            fields.Clear();
            foreach (var field in json.Properties())
            {
                fields[field.Name] = (string)field.Value ?? "";
            }
        }
    }

    internal class RfcTable : IRfcTable
    {
        private readonly List<RfcStructure> rows = new List<RfcStructure>();

        public RfcTable()
        {
            Metadata = new RfcTableMetadata();
            CurrentIndex = -1;
        }

        public RfcTableMetadata Metadata { get; private set; }

        public int RowCount
        {
            get { return rows.Count; }
        }

        public int CurrentIndex { get; set; }

        // Adds the row after the others.
        public void Insert(IRfcStructure row)
        {
            rows.Add((RfcStructure)row);
        }

        public string GetString(string name)
        {
            if (CurrentIndex < 0 || CurrentIndex >= rows.Count)
            {
                throw new InvalidOperationException(string.Format("table has no current row to read {0} from", name));
            }
            return rows[CurrentIndex].GetString(name);
        }

        public double GetDouble(string name)
        {
            return RfcText.ToDouble(GetString(name));
        }

        public float GetFloat(string name)
        {
            return (float)GetDouble(name);
        }

        internal JArray ToJson()
        {
            var json = new JArray();
            foreach (RfcStructure row in rows)
            {
                json.Add(row.ToJson());
            }
            return json;
        }

        // The reply's rows replace the table's; the first becomes the current row.
        internal void Load(JArray json)
        {
            rows.Clear();
            foreach (JObject line in json)
            {
                var row = new RfcStructure();
                row.Load(line);
                rows.Add(row);
            }
            CurrentIndex = rows.Count > 0 ? 0 : -1;
        }
    }

    internal class RfcFunction : IRfcFunction
    {
        private readonly string functionName;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Dictionary<string, RfcStructure> structures = new Dictionary<string, RfcStructure>();
        private readonly Dictionary<string, RfcTable> tables = new Dictionary<string, RfcTable>();

        internal RfcFunction(string name)
        {
            functionName = name;
        }

        public void SetValue(string name, object value)
        {
            values[name] = RfcText.Format(value);
        }

        public object GetValue(string name)
        {
            return GetString(name);
        }

        public string GetString(string name)
        {
            string value;
            // A name that was never set and never came back in a reply reads as "" here. The SAP
            // connector checks names against the function's metadata and throws for an unknown
            // parameter.
            return values.TryGetValue(name, out value) ? value : "";
        }

        public double GetDouble(string name)
        {
            return RfcText.ToDouble(GetString(name));
        }

        public IRfcStructure GetStructure(string name)
        {
            return Part(structures, name);
        }

        // The flag changes nothing here: the structure returned is the function's own.
        public IRfcStructure GetStructure(string name, bool flag)
        {
            return GetStructure(name);
        }

        public IRfcTable GetTable(string name)
        {
            return Part(tables, name);
        }

        // A structure or table is made empty on first use.
        private static T Part<T>(Dictionary<string, T> parts, string name) where T : new()
        {
            T part;
            if (!parts.TryGetValue(name, out part))
            {
                part = new T();
                parts[name] = part;
            }
            return part;
        }

        public void Invoke(RfcDestination destination)
        {
            var request = new JObject();
            foreach (var value in values)
            {
                request[value.Key] = value.Value;
            }
            foreach (var structure in structures)
            {
                request[structure.Key] = structure.Value.ToJson();
            }
            foreach (var table in tables)
            {
                request[table.Key] = table.Value.ToJson();
            }
            foreach (JProperty part in destination.Call(functionName, request).Properties())
            {
                if (part.Value is JObject)
                {
                    Part(structures, part.Name).Load((JObject)part.Value);
                }
                else if (part.Value is JArray)
                {
                    Part(tables, part.Name).Load((JArray)part.Value);
                }
                else
                {
                    values[part.Name] = (string)part.Value ?? "";
                }
            }
        }
    }
}
