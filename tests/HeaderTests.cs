/*
 * Checks the test site's header rules through echo.ashx, whose reply lists the path and the
 * request headers the page saw.
 */
using Xunit;

[Collection("host")]
public class HeaderTests
{
    readonly Host m_host;
    public HeaderTests(Host host) { m_host = host; }

    [Fact]
    public void ModuleStartsAndServesAPlainRequest()
    {
        Reply reply = m_host.Send("/echo.ashx");
        Assert.Equal(200, reply.Status);
        Assert.Contains("path: /echo.ashx\n", reply.Text);
        Assert.Equal("added", reply.Headers["X-Out-Add"]);
    }

    [Fact]
    public void RequestHeaderRulesChangeWhatThePageSees()
    {
        // X-App and X-Set arrive with values that the rules append to and replace, and X-Gone must
        // be removed before the page runs.
        string text = m_host.Send("/echo.ashx", "GET", null, null, "X-App: orig", "X-Set: old", "X-Gone: 1").Text;
        Assert.Contains("header X-Add: added\n", text);
        Assert.Contains("header X-App: orig, appended\n", text);
        Assert.Contains("header X-Set: set\n", text);
        Assert.DoesNotContain("X-Gone", text);
    }

    [Fact]
    public void ResponseHeaderRulesChangeWhatTheClientGets()
    {
        // Of the two extra request headers, only X-Echo-One may come back in the response.
        Reply reply = m_host.Send("/echo.ashx", "GET", null, null, "X-Echo-One: e1", "X-Other: o");
        Assert.Equal("added", reply.Headers["X-Out-Add"]);
        Assert.Equal("page, appended", reply.Headers["X-Out-App"]);
        Assert.Equal("set", reply.Headers["X-Out-Set"]);
        // A header the rules unset is absent, so the collection returns null for it.
        Assert.Null(reply.Headers["X-Out-Unset"]);
        Assert.Equal("e1", reply.Headers["X-Echo-One"]);
        Assert.Null(reply.Headers["X-Other"]);
    }
}
