// Stand-in for the Firebase Realtime Database client: it reads and writes the database in its REST form over HTTP.
using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
        internal string databaseUrl;
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
        {
            app.databaseUrl = url;
        }
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference GetReference(string path) => new DatabaseReference(FirebaseApp.DefaultInstance.databaseUrl + path + ".json");
    }

    public class DatabaseReference
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private readonly string url;

        internal DatabaseReference(string url)
        {
            this.url = url;
        }

        // reads the value, hands it to the transaction and writes it back only on Success
        public void RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            // Unlike the SDK, whose transactions run as tasks and retry the handler when the
            // server value changes, this stub blocks the caller. It reads once and writes once
            // with no conflict check, and it prints a failed request instead of faulting a task.
            try
            {
                MutableData data = new MutableData { Value = ToObject(JsonDocument.Parse(http.GetStringAsync(url).GetAwaiter().GetResult()).RootElement) };
                if (transaction(data).success)
                {
                    StringContent body = new StringContent(JsonSerializer.Serialize(data.Value), Encoding.UTF8, "application/json");
                    http.PutAsync(url, body).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Console.Error.WriteLine("database: " + e.Message);
            }
        }

        // objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long
        private static object ToObject(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value)),
            JsonValueKind.Array => e.EnumerateArray().Select(ToObject).ToList(),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.TryGetInt64(out long l) ? (object)l : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null,
        };
    }

    public class MutableData
    {
        public object Value { get; set; }
        public long ChildrenCount => Value is ICollection children ? children.Count : 0;
    }

    public class TransactionResult
    {
        internal bool success;

        public static TransactionResult Success(MutableData data) => new TransactionResult { success = true };
        public static TransactionResult Abort() => new TransactionResult();
    }
}
