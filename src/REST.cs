/*
 * Wraps Unity's WWW around a fixed base URL: Get and Post append a path to Url and pass the
 * headers, and the Put extension wraps a PUT in a one-entry /batch POST.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MiniJSON;

public static class BuddyExtensions
{
    public static WWW Put(this REST rest, string subUrl, string jsonData, Dictionary<string, string> headers = null)
    {
        var requests = GenerateRequest(subUrl, "PUT", jsonData);
        return rest.Post("/batch", requests, headers);
    }

    static string GenerateRequest(string subUrl, string method, string jsonData)
    {
        // The path is JSON-quoted, and the whole array text is serialized again, so requests
        // carries it as one JSON string.
        return "{requests: " + Json.Serialize(string.Format("[{{'Key': 0, 'Method':'{0}', 'Path': {1}, 'Parameters': {2}}}]", method, Json.Serialize(subUrl), jsonData)) + "}";
    }
}

public class REST 
{
    public REST(string url)
    {
        Url = url;
    }

    public string Url { get; set; }

    public WWW Get(string subUrl, Dictionary<string, string> headers = null)
    {
        return new WWW(Url + subUrl, null, headers);
    }

    public WWW Post(string subUrl, string jsonData, Dictionary<string, string> headers = null)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        // An empty body becomes null, and WWW then sends a GET.
        return new WWW(Url + subUrl, !string.IsNullOrEmpty(jsonData) ? encoding.GetBytes(jsonData) : null, headers);
    }

    public delegate void WWWDelegate(WWW www);
}
