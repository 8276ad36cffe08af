// Stand-in for Proyecto26's RestClient: a real HTTP GET whose JSON body fills the public fields of T.
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Proyecto26
{
    public static class RestClient
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

        public static Promise<T> Get<T>(string url)
        {
            try
            {
                string body = http.GetStringAsync(url).GetAwaiter().GetResult();
                return new Promise<T> { value = JsonSerializer.Deserialize<T>(body, fields), done = true };
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
            {
                return new Promise<T>();
            }
        }
    }

    public class Promise<T>
    {
        internal T value;
        internal bool done;

        // the action is not called when the request failed
        public Promise<T> Then(Action<T> action)
        {
            if (done)
                action(value);
            return this;
        }

        // called whether the request succeeded or failed
        public void Finally(Action action)
        {
            action();
        }
    }
}
