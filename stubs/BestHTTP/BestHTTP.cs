// Replacement for the BestHTTP library: only the members Scene calls, over System.Net.Http and file reading.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace BestHTTP
{
    public enum HTTPRequestStates { Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public class HTTPResponse
    {
        public int StatusCode;
        public string Message;
        public byte[] Data;
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public string DataAsText => Encoding.UTF8.GetString(Data);
    }

    public class HTTPRequest(Uri uri, Action<HTTPRequest, HTTPResponse> callback)
    {
        static readonly HttpClient Client = new HttpClient();
        public object Tag;
        public HTTPRequestStates State;
        public Exception Exception;

        // Calls back on the caller's thread.
        public void Send()
        {
            HTTPResponse response = null;
            try
            {
                // Blocks until done, whereas BestHTTP's Send returns at once.
                if (uri.IsFile)
                {
                    response = new HTTPResponse { StatusCode = 200, Data = File.ReadAllBytes(uri.LocalPath) };
                }
                else
                {
                    using HttpResponseMessage answer = Client.GetAsync(uri).GetAwaiter().GetResult();
                    response = new HTTPResponse { StatusCode = (int)answer.StatusCode, Message = answer.ReasonPhrase, Data = answer.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult() };
                }
                State = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                // Every failure, timeouts included, is Error here; BestHTTP reports timeouts as
                // ConnectionTimedOut or TimedOut.
                State = HTTPRequestStates.Error;
                Exception = e;
            }
            callback(this, response);
        }
    }
}
