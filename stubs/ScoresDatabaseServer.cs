// Stand-in for the Firebase Realtime Database server: a small HTTP server on 127.0.0.1 that answers GET and PUT
// of /<path>.json on one JSON tree kept in a file (object keys and array indices as path segments).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class ScoresDatabaseServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string file;

    public ScoresDatabaseServer(string file, int port)
    {
        this.file = file;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (path.Length > 0 && path[^1].EndsWith(".json"))
                    path[^1] = path[^1][..^5];
                JsonNode root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
                string answer;
                if (context.Request.HttpMethod == "GET")
                {
                    answer = path.Aggregate(root, Child)?.ToJsonString() ?? "null";
                }
                else if (context.Request.HttpMethod == "PUT")
                {
                    answer = new StreamReader(context.Request.InputStream).ReadToEnd();
                    JsonNode value = JsonNode.Parse(answer);
                    if (path.Length == 0)
                    {
                        root = value;
                    }
                    else
                    {
                        JsonNode node = root ??= new JsonObject();
                        foreach (string key in path[..^1])
                        {
                            node = Child(node, key) ?? Set(node, key, new JsonObject());
                        }
                        // A PUT of null stores a null value under the key, where Firebase deletes
                        // the key.
                        Set(node, path[^1], value);
                    }
                    File.WriteAllText(file, root?.ToJsonString() ?? "null");
                }
                else
                {
                    // The Firebase REST API also takes POST, PATCH and DELETE, but here any method
                    // other than GET or PUT answers 400.
                    throw new InvalidOperationException(context.Request.HttpMethod);
                }
                Answer(context, 200, answer);
            }
            catch (Exception e)
            {
                Answer(context, 400, "{\"error\": \"" + e.GetType().Name + "\"}");
            }
        }
    }

    // a missing path reads as null
    private static JsonNode Child(JsonNode node, string key)
    {
        if (node is JsonArray array)
            return int.TryParse(key, out int i) && i >= 0 && i < array.Count ? array[i] : null;
        return node is JsonObject obj ? obj[key] : null;
    }

    private static JsonNode Set(JsonNode node, string key, JsonNode value)
    {
        if (node is JsonArray array && int.TryParse(key, out int i) && i >= 0 && i <= array.Count)
        {
            if (i == array.Count)
                array.Add(value);
            else
                array[i] = value;
        }
        else
        {
            ((JsonObject)node)[key] = value;
        }
        return value;
    }

    private static void Answer(HttpListenerContext context, int status, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }
}
