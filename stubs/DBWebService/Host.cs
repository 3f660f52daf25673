// Stand-in for the DB web service: the web server of DBOperationsService.asmx. Debian's xsp4 (4.2)
// does not start on Debian's Mono 6.8 (its SSL code needs Mono.Security.Protocol.Tls, which that
// Mono no longer has), so this host does xsp4's part: ASP.NET (System.Web) over an HttpListener
// on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

public class Host : MarshalByRefObject
{
    static void Main(string[] args)
    {
        // The ASP.NET application domain loads this assembly from the root's bin/ folder. ASP.NET
        // unloads that domain when bin/ changes; a new one then takes over, as under xsp4.
        while (true)
        {
            try
            {
                Host objHost = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Path.GetFullPath(args[1]));
                objHost.Start(int.Parse(args[0]));
                while (true)
                {
                    Thread.Sleep(1000);
                    objHost.Ping();
                }
            }
            catch (AppDomainUnloadedException)
            {
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
        }
    }

    public override object InitializeLifetimeService()
    {
        return null;
    }

    public void Ping()
    {
    }

    /// <summary>
    /// Listens on 127.0.0.1 from a thread of the ASP.NET domain, closed when that domain unloads.
    /// </summary>
    public void Start(int intPort)
    {
        HttpListener objListener = new HttpListener();
        objListener.Prefixes.Add("http://127.0.0.1:" + intPort + "/");
        objListener.Start();
        AppDomain.CurrentDomain.DomainUnload += delegate { objListener.Close(); };
        Console.WriteLine("Listening on http://127.0.0.1:" + intPort + "/");
        new Thread(delegate ()
        {
            while (true)
            {
                HttpListenerContext objContext;
                try
                {
                    objContext = objListener.GetContext();
                }
                catch (HttpListenerException)
                {
                    // Closed as the domain unloads.
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { HttpRuntime.ProcessRequest(new WorkerRequest(objContext)); });
            }
        }) { IsBackground = true }.Start();
    }
}

/// <summary>
/// One HttpListener request as ASP.NET reads it: verb, path, headers and the whole body.
/// </summary>
public class WorkerRequest : SimpleWorkerRequest
{
    HttpListenerContext objContext;
    byte[] arrBody;

    public WorkerRequest(HttpListenerContext objCtx)
        : base(objCtx.Request.Url.AbsolutePath.TrimStart('/'), objCtx.Request.Url.Query.TrimStart('?'), null)
    {
        objContext = objCtx;
        MemoryStream objBody = new MemoryStream();
        objCtx.Request.InputStream.CopyTo(objBody);
        arrBody = objBody.ToArray();
    }

    public override string GetHttpVerbName() { return objContext.Request.HttpMethod; }
    public override string GetKnownRequestHeader(int index) { return objContext.Request.Headers[GetKnownRequestHeaderName(index)]; }
    public override string GetUnknownRequestHeader(string name) { return objContext.Request.Headers[name]; }
    public override byte[] GetPreloadedEntityBody() { return arrBody; }
    public override bool IsEntireEntityBodyIsPreloaded() { return true; }
    public override int GetTotalEntityBodyLength() { return arrBody.Length; }
    public override void SendStatus(int statusCode, string statusDescription) { objContext.Response.StatusCode = statusCode; }

    public override void SendKnownResponseHeader(int index, string value)
    {
        // HttpListener sets the length and connection headers itself.
        if (index == HeaderContentType)
            objContext.Response.ContentType = value;
        else if (index != HeaderContentLength && index != HeaderConnection && index != HeaderTransferEncoding)
            objContext.Response.Headers[GetKnownResponseHeaderName(index)] = value;
    }

    public override void SendUnknownResponseHeader(string name, string value) { objContext.Response.Headers[name] = value; }
    public override void SendResponseFromMemory(byte[] data, int length) { objContext.Response.OutputStream.Write(data, 0, length); }
    public override void FlushResponse(bool finalFlush) { if (finalFlush) objContext.Response.Close(); }
}
