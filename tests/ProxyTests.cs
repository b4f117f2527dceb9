/*
 * Sends requests through the host's /proxy paths and checks two things: the back end gets the
 * method, the forwarding headers and the whole body, whether plain or chunked, and missing pages,
 * timeouts and bad certificates come back as error statuses.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

[Collection("host")]
public class ProxyTests
{
    readonly Host m_host;
    public ProxyTests(Host host) { m_host = host; }

    [Fact]
    public void ProxiedRequestsReachTheBackEndWholeAndComeBack()
    {
        byte[] body = new byte[300 * 1024];
        // The seed is fixed, so the same 307200 bytes are sent on every run.
        new Random(7).NextBytes(body);
        Reply reply = m_host.Send("/proxy/post", "POST", body, "application/octet-stream");
        Assert.True(200 == reply.Status, reply.Text);
        Assert.Equal("yes", reply.Headers["X-Backend"]);
        string head = Encoding.UTF8.GetString(reply.Body, 0, 2000);
        // The echoed headers end at the first "--\n" within the 2000 decoded bytes, and end is the
        // offset just past it, where the raw body starts. For example, a marker at 200 gives 203.
        int end = head.IndexOf("--\n") + 3;
        Assert.StartsWith("POST\n", head);
        foreach (string name in new[] { "Via: ", "X-Forwarded-For: ", "X-Forwarded-Server: ", "X-Forwarded-Host: ", "X-Set: set" })
            Assert.Contains(name, head.Substring(0, end));
        Assert.Equal(body, reply.Body.Skip(end).ToArray());

        reply = m_host.Send("/proxy/get");
        Assert.Equal(200, reply.Status);
        Assert.StartsWith("GET\n", reply.Text);

        reply = m_host.Send("/proxy/chunked", "POST", Encoding.UTF8.GetBytes("chunked body"), "text/plain", "Transfer-Encoding: chunked");
        Assert.Equal(200, reply.Status);
        Assert.EndsWith("--\nchunked body", reply.Text);
    }

    [Fact]
    public void BackEndErrorsTimeoutsAndBadCertificatesGiveErrors()
    {
        Assert.Equal(404, m_host.Send("/proxy/missing").Status);
        Assert.Equal(502, m_host.Send("/proxy/slow").Status);
        // A second timeout still gives 502, and the request after it must still succeed.
        Assert.Equal(502, m_host.Send("/proxy/slow").Status);
        Assert.Equal(200, m_host.Send("/proxy/after").Status);
        Reply reply = m_host.Send("/tls/x");
        Assert.Equal(500, reply.Status);
        Assert.Contains("TrustFailure", reply.Text);
    }
}
