// Stand-in for the Facebook SDK for Unity (Facebook.Unity result interfaces and delegates): one plain result class carries every answer.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppInviteResult : IResult
    {
    }

    /// <summary>The answer handed to every callback: the JSON text and the same data as a dictionary, or an error.</summary>
    internal sealed class LocalResult : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }

        public static LocalResult Success(Dictionary<string, object> data)
        {
            LocalResult result = new LocalResult();
            result.ResultDictionary = data;
            result.RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            return result;
        }

        public static LocalResult Failure(string error)
        {
            LocalResult result = new LocalResult();
            result.Error = error;
            result.RawResult = string.Empty;
            return result;
        }
    }
}
