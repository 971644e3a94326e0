/*
 * Describes a collection export file as plain classes and loads one from disk. ConvertToClass
 * reads the whole file, and Newtonsoft.Json maps it onto Root, from which folders, requests, saved
 * responses and variables hang. Keys absent from the file leave the matching properties null, so
 * callers must check before walking any list.
 */
using Backend.Helpers.Exceptions;
using Newtonsoft.Json;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using Backend.Models;
using NLog;

namespace Backend.Helpers.Integration
{
    /// <summary>
    /// One node of the tree: Root.item holds the top level, and each folder nests further Items in
    /// item to any depth, so a full walk must recurse or keep a stack.
    /// </summary>
    public class Item
    {
        public string name { get; set; }
        public List<Item> item { get; set; } // 폴더인 경우 가짐
        public Request request { get; set; } // API인 경우 가짐
        public List<Response> response { get; set; }
    }

    /// <summary>
    /// Shared by Request and OriginalRequest; formdata reuses Query for its key, value and
    /// description entries.
    /// </summary>
    public class Body
    {
        public string mode { get; set; }
        public string raw { get; set; }
        public List<Query> formdata { get; set; }
        public Options options { get; set; }
    }

    /// <summary>
    /// Reused for both request headers and saved response headers.
    /// </summary>
    public class Header
    {
        public string type { get; set; }
        public string key { get; set; }
        public string value { get; set; }
    }

    public class Info
    {
        public string _postman_id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string schema { get; set; }
        public string _exporter_id { get; set; }
    }

    public class Options
    {
        public Raw raw { get; set; }
    }

    /// <summary>
    /// Like Request, but its header list is List&lt;object&gt;, so any element shape is accepted;
    /// Newtonsoft fills such elements with JObject or JValue tokens.
    /// </summary>
    public class OriginalRequest
    {
        public string method { get; set; }
        public List<object> header { get; set; }
        public Url url { get; set; }
        public Body body { get; set; }
    }

    public class Query
    {
        public string key { get; set; }
        public string value { get; set; }
        public string description { get; set; }
    }

    public class Raw
    {
        public string language { get; set; }
    }

    public class Request
    {
        public string method { get; set; }
        public List<Header> header { get; set; }
        public Url url { get; set; }
        public string description { get; set; }
        public Body body { get; set; }
    }

    /// <summary>
    /// Here body is a plain string, unlike Request.body, so a saved response body is kept as the
    /// text found in the file.
    /// </summary>
    public class Response
    {
        public string name { get; set; }
        public OriginalRequest originalRequest { get; set; }
        public string status { get; set; }
        public int code { get; set; }
        public string _postman_previewlanguage { get; set; }
        public List<Header> header { get; set; }
        public List<object> cookie { get; set; }
        public string body { get; set; }
    }

    public class Root
    {
        public Info info { get; set; }
        public List<Item> item { get; set; }
        public List<Variable> variable { get; set; }
    }

    /// <summary>
    /// Keeps the full raw address alongside its split host and path segments, its query pairs and
    /// its path variables.
    /// </summary>
    public class Url
    {
        public string raw { get; set; }
        public List<string> host { get; set; }
        public List<string> path { get; set; }
        public List<Query> query { get; set; }
        public List<Variable> variable { get; set; }
    }

    /// <summary>
    /// Used both for collection-level variables on Root and for path variables on Url.
    /// </summary>
    public class Variable
    {
        public string key { get; set; }
        public string value { get; set; }
        public string description { get; set; }
        public string type { get; set; }
    }

    public class Postman : IDisposable
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private bool IsDisposed = false;

        public Root ConvertToClass(String file)
        {
            try
            {
                // The whole file is read at once; a missing file or bad path throws here and is
                // logged and rethrown.
                var jsonString = System.IO.File.ReadAllText(file);
                // Newtonsoft matches JSON keys to these lower-case property names without regard
                // to case.
                return JsonConvert.DeserializeObject<Root>(jsonString);
            }
            catch (Exception e)
            {
                _logger.Error("ConvertToClass Error : " + (e.InnerException != null ? e.InnerException.Message : e.Message + "\r\n" + e.StackTrace));
                throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
        }
    }
}
