/*
 * Posts a byte array to a URI asynchronously with HttpWebRequest and calls back exactly once: with
 * the response, or with null when the request fails.
 */
using System;
using System.Net;

namespace ZalnoRen.Common
{
    internal class AsyncPostUtils
    {
        public void Post(Uri uri, byte[] data, Action<HttpWebResponse> callback)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                // The body is written in the request-stream callback, and only after that is the
                // response requested; a failure there, including a failed write, reports null
                // without asking for a response.
                request.BeginGetRequestStream(requestResult =>
                {
                    try
                    {
                        using (var stream = request.EndGetRequestStream(requestResult))
                            stream.Write(data, 0, data.Length);
                        request.BeginGetResponse(responseResult =>
                        {
                            HttpWebResponse response;
                            try
                            {
                                // EndGetResponse throws a WebException for HTTP error statuses as
                                // well as network failures, so a non-success status also arrives
                                // as null.
                                response = (HttpWebResponse)request.EndGetResponse(responseResult);
                            }
                            catch (Exception)
                            {
                                response = null;
                            }
                            // The response is disposed as soon as the callback returns, so the
                            // callback must read it before then; using accepts a null response.
                            using (response)
                                callback(response);
                        }, null);
                    }
                    catch (Exception)
                    {
                        callback(null);
                    }
                }, null);
            }
            catch (Exception)
            {
                // Covers failures while creating the request or starting the stream call, such as
                // a URI whose request is not an HttpWebRequest.
                callback(null);
            }
        }
    }
}
