<%@ WebHandler Language="C#" Class="Echo" %>
// Test page: writes what it sees of the request, and sets response headers for the header rules.
using System.Web;

public class Echo : IHttpHandler
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        HttpRequest request = context.Request;
        HttpResponse response = context.Response;
        response.ContentType = "text/plain";
        response.AppendHeader("X-Out-App", "page");
        response.AppendHeader("X-Out-Set", "page");
        response.AppendHeader("X-Out-Unset", "page");
        response.Write("path: " + request.Path + "\n");
        foreach (string key in request.QueryString)
            response.Write("query " + key + "=" + request.QueryString[key] + "\n");
        foreach (string key in request.Headers)
            response.Write("header " + key + ": " + request.Headers[key] + "\n");
        response.Write("item MYVAR=" + context.Items["MYVAR"] + "\n");
    }
}
