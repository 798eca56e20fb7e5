// Stand-in for the PVS SOAP server, which commands other machines and is not rebuilt here. It
// hosts the ICommandSet contract over the default NetTcpBinding at
// net.tcp://<host name>:<port>/pvs/mapi/commandset and answers from tables read at start from
// tables/<command>.csv (a header line, then one row a line; a field in double quotes may hold
// commas, with a doubled double quote standing for one). Commands that would act on other
// machines are only acknowledged.
//
// Usage: mono PvsSoapServer.exe [--port 54322] [--tables <folder>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using SoapServer;

namespace PvsSoapServer
{
    using Row = List<KeyValuePair<string, string>>;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    class CommandSet : ICommandSet
    {
        private const int PAGE_SIZE = 5;
        private const int CHUNK_SIZE = 10000;

        private readonly Dictionary<string, List<Row>> tables = new Dictionary<string, List<Row>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Queue<KeyValuePair<string, string>[][]>> pages = new Dictionary<string, Queue<KeyValuePair<string, string>[][]>>();
        private readonly Dictionary<string, byte[]> stored = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, KeyValuePair<string, MemoryStream>> uploads = new Dictionary<string, KeyValuePair<string, MemoryStream>>();
        private readonly Dictionary<string, Queue<byte[]>> downloads = new Dictionary<string, Queue<byte[]>>();

        public CommandSet(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.csv"))
            {
                string[] lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToArray();
                string[] header = lines[0].Split(',');
                tables[Path.GetFileNameWithoutExtension(file)] = lines.Skip(1)
                    .Select(l => header.Zip(Fields(l), (k, v) => new KeyValuePair<string, string>(k, v)).ToList())
                    .ToList();
            }
        }

        private static IEnumerable<string> Fields(string line)
        {
            return Regex.Matches(line, "(?<=^|,)(\"(?:[^\"]|\"\")*\"|[^,]*)").Cast<Match>().Select(m => m.Groups[1].Value)
                .Select(v => v.StartsWith("\"") ? v.Substring(1, v.Length - 2).Replace("\"\"", "\"") : v);
        }

        private static MapiReturn Ok()
        {
            return new MapiReturn { returnCode = 0 };
        }

        private static MapiReturn Error(int code, string message)
        {
            return new MapiReturn { returnCode = code, message = message, exceptionType = "MapiException" };
        }

        private static MapiReturn UnknownCommand(string command)
        {
            return Error(1, "Unknown command: " + command);
        }

        private static bool Matches(Row row, KeyValuePair<string, string>[] parameters)
        {
            return parameters == null || parameters.All(p => row.Any(f => string.Equals(f.Key, p.Key, StringComparison.OrdinalIgnoreCase) && f.Value == p.Value));
        }

        private static string Value(Row row, string field)
        {
            return row.FirstOrDefault(f => string.Equals(f.Key, field, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static void SetValue(Row row, KeyValuePair<string, string> field)
        {
            int at = row.FindIndex(f => string.Equals(f.Key, field.Key, StringComparison.OrdinalIgnoreCase));
            if (at < 0)
                row.Add(field);
            else
                row[at] = new KeyValuePair<string, string>(row[at].Key, field.Value);
        }

        // Hands back the first part of all; the rest waits under the returned id (null when none).
        private static string Split<T>(T[] all, int size, Dictionary<string, Queue<T[]>> waiting, out T[] first)
        {
            first = all.Take(size).ToArray();
            if (all.Length <= size)
                return null;
            var rest = new Queue<T[]>();
            for (int offset = size; offset < all.Length; offset += size)
                rest.Enqueue(all.Skip(offset).Take(size).ToArray());
            string id = Guid.NewGuid().ToString();
            waiting[id] = rest;
            return id;
        }

        private static MapiReturn Next<T>(Dictionary<string, Queue<T[]>> waiting, string id, out T[] part)
        {
            part = null;
            Queue<T[]> rest;
            if (id == null || !waiting.TryGetValue(id, out rest))
                return Error(2, "Unknown nextGUID: " + id);
            part = rest.Dequeue();
            if (rest.Count == 0)
                waiting.Remove(id);
            return Ok();
        }

        private KeyValuePair<string, string>[][] Select(string command, KeyValuePair<string, string>[] parameters, string sortField, bool ascending, string[] fields)
        {
            IEnumerable<Row> rows = tables[command].Where(r => Matches(r, parameters));
            if (!string.IsNullOrEmpty(sortField))
                rows = ascending ? rows.OrderBy(r => Value(r, sortField), StringComparer.Ordinal) : rows.OrderByDescending(r => Value(r, sortField), StringComparer.Ordinal);
            if (fields != null)
                rows = rows.Select(r => r.Where(f => fields.Contains(f.Key, StringComparer.OrdinalIgnoreCase)).ToList());
            return rows.Select(r => r.ToArray()).ToArray();
        }

        public MapiReturn ExecuteInfo(out KeyValuePair<string, string>[][] records, string command, KeyValuePair<string, string>[] parameters, string[] fields)
        {
            records = null;
            if (!tables.ContainsKey(command))
                return UnknownCommand(command);
            records = Select(command, parameters, null, true, fields);
            return Ok();
        }

        public MapiReturn ExecuteGetFirst(out KeyValuePair<string, string>[][] records, out int totalCount, out string nextGUID, string command, KeyValuePair<string, string>[] parameters, string sortField, bool ascending, string[] fields)
        {
            records = null;
            totalCount = 0;
            nextGUID = null;
            if (!tables.ContainsKey(command))
                return UnknownCommand(command);
            KeyValuePair<string, string>[][] all = Select(command, parameters, sortField, ascending, fields);
            totalCount = all.Length;
            nextGUID = Split(all, PAGE_SIZE, pages, out records);
            return Ok();
        }

        public MapiReturn ExecuteGetNext(out KeyValuePair<string, string>[][] records, string nextGUID)
        {
            return Next(pages, nextGUID, out records);
        }

        public MapiReturn ExecuteAdd(out string resultId, string command, KeyValuePair<string, string>[] record)
        {
            resultId = null;
            if (!tables.ContainsKey(command))
                return UnknownCommand(command);
            resultId = Guid.NewGuid().ToString();
            // The first column of a table holds its id.
            List<Row> table = tables[command];
            string idField = table.Count > 0 ? table[0][0].Key : command + "Id";
            var row = new Row { new KeyValuePair<string, string>(idField, resultId) };
            foreach (KeyValuePair<string, string> field in record ?? new KeyValuePair<string, string>[0])
                if (!string.Equals(field.Key, idField, StringComparison.OrdinalIgnoreCase))
                    SetValue(row, field);
            table.Add(row);
            return Ok();
        }

        public MapiReturn ExecuteDelete(string command, KeyValuePair<string, string>[] parameters)
        {
            if (!tables.ContainsKey(command))
                return UnknownCommand(command);
            tables[command].RemoveAll(r => Matches(r, parameters));
            return Ok();
        }

        public MapiReturn ExecuteSet(string command, KeyValuePair<string, string>[] parameters, KeyValuePair<string, string>[] fields)
        {
            if (!tables.ContainsKey(command))
                return UnknownCommand(command);
            foreach (Row row in tables[command].Where(r => Matches(r, parameters)))
                foreach (KeyValuePair<string, string> field in fields ?? new KeyValuePair<string, string>[0])
                    SetValue(row, field);
            return Ok();
        }

        public MapiReturn ExecuteSetList(string command, KeyValuePair<string, string>[] parameters, KeyValuePair<string, string>[][] records)
        {
            if (!tables.ContainsKey(command))
                return UnknownCommand(command);
            tables[command].RemoveAll(r => Matches(r, parameters));
            tables[command].AddRange((records ?? new KeyValuePair<string, string>[0][]).Select(r => r.ToList()));
            return Ok();
        }

        public MapiReturn ExecuteRunByteArrayInputFirst(string command, KeyValuePair<string, string>[] parameters, byte[] dataIn, int totalLength, string nextGUID)
        {
            if (nextGUID == null || dataIn.Length >= totalLength)
            {
                stored[command] = dataIn;
                return Ok();
            }
            var buffer = new MemoryStream(totalLength);
            buffer.Write(dataIn, 0, dataIn.Length);
            uploads[nextGUID] = new KeyValuePair<string, MemoryStream>(command, buffer);
            return Ok();
        }

        public MapiReturn ExecuteRunByteArrayInputNext(string nextGUID, byte[] dataIn)
        {
            KeyValuePair<string, MemoryStream> upload;
            if (nextGUID == null || !uploads.TryGetValue(nextGUID, out upload))
                return Error(2, "Unknown nextGUID: " + nextGUID);
            upload.Value.Write(dataIn, 0, dataIn.Length);
            if (upload.Value.Length >= upload.Value.Capacity)
            {
                stored[upload.Key] = upload.Value.ToArray();
                uploads.Remove(nextGUID);
            }
            return Ok();
        }

        public MapiReturn ExecuteRunByteArrayOutputFirst(out byte[] dataOut, out int totalLength, out string nextGUID, string command, KeyValuePair<string, string>[] parameters)
        {
            dataOut = null;
            totalLength = 0;
            nextGUID = null;
            byte[] data;
            if (!stored.TryGetValue(command, out data))
                return Error(3, "No data stored for command: " + command);
            totalLength = data.Length;
            nextGUID = Split(data, CHUNK_SIZE, downloads, out dataOut);
            return Ok();
        }

        public MapiReturn ExecuteRunByteArrayOutputNext(out byte[] dataOut, string nextGUID)
        {
            return Next(downloads, nextGUID, out dataOut);
        }

        // These would command machines that are not here, so they are only acknowledged.
        public MapiReturn ExecuteRun(string command, KeyValuePair<string, string>[] parameters)
        {
            return Ok();
        }

        public MapiReturn ExecuteRunWithReturn(out string rv, string command, KeyValuePair<string, string>[] parameters)
        {
            rv = "";
            return Ok();
        }

        public MapiReturn ExecuteMacroSet(TransactionCommand[] commands)
        {
            return Ok();
        }

        public int KeepAlive(int data)
        {
            return 0;
        }

        // The channel never calls these.
        public MapiReturn ExecuteGet(out KeyValuePair<string, string>[][] records, string command, KeyValuePair<string, string>[] parameters, string sortField, bool ascending, string[] fields)
        {
            records = null;
            return Error(4, "ExecuteGet is not served; use ExecuteGetFirst");
        }

        public MapiReturn ExecuteRunByteArrayInput(string command, KeyValuePair<string, string>[] parameters, byte[] dataIn)
        {
            return Error(4, "ExecuteRunByteArrayInput is not served; use ExecuteRunByteArrayInputFirst");
        }

        public MapiReturn ExecuteRunByteArrayOutput(out byte[] dataOut, string command, KeyValuePair<string, string>[] parameters)
        {
            dataOut = null;
            return Error(4, "ExecuteRunByteArrayOutput is not served; use ExecuteRunByteArrayOutputFirst");
        }

        public MapiReturn ExecuteMapiReturnNext(out KeyValuePair<string, MapiReturn>[] records, out string message, string nextGUID)
        {
            records = null;
            message = null;
            return Error(4, "ExecuteMapiReturnNext is not served");
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            int port = 54322;
            string folder = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "tables");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--tables")
                    folder = args[i + 1];
            }

            string address = "net.tcp://" + Dns.GetHostName() + ":" + port + "/pvs/mapi/commandset";
            var host = new ServiceHost(new CommandSet(folder));
            host.AddServiceEndpoint(typeof(ICommandSet), new NetTcpBinding(), address);
            host.Open();
            Console.WriteLine("PvsSoapServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
