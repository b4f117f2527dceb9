/*
 * Sends requests through the host to the agent handler and checks the Director's text reply, which
 * echoes the url, method, application, client and each parameter.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

[Collection("host")]
public class HandlerTests
{
    readonly Host m_host;
    public HandlerTests(Host host) { m_host = host; }

    [Fact]
    public void RequestGoesToTheAgentAndItsReplyComesBack()
    {
        Reply reply = m_host.Send("/agent.axd?a=1&b=2");
        Assert.Equal(200, reply.Status);
        Assert.Equal("text/plain; charset=utf-8", reply.Headers["Content-Type"]);
        Assert.Contains("url: /agent.axd\nmethod: GET\napplication: \n", reply.Text);
        Assert.Contains("param: a=1\n", reply.Text);
        Assert.Contains("param: b=2\n", reply.Text);

        // The wnd,panel segment is stripped from the URL the agent sees, and the form value %C3%A9
        // arrives decoded as é.
        reply = m_host.Send("/agent.axd/wnd,panel/rest", "POST", Encoding.UTF8.GetBytes("x=1&y=%C3%A9"), "application/x-www-form-urlencoded");
        Assert.Contains("url: /agent.axd/rest\nmethod: POST\n", reply.Text);
        Assert.Contains("param: x=1\n", reply.Text);
        Assert.Contains("param: y=é\n", reply.Text);
    }

    [Fact]
    public void NoAgentGivesAnErrorPageAndARestartedAgentIsReached()
    {
        Assert.Equal(200, m_host.Send("/agent.axd?a=1").Status);
        m_host.StopDirector();
        Stopwatch watch = Stopwatch.StartNew();
        // With the Director stopped, the handler must answer 500 within 20 seconds instead of
        // hanging.
        Assert.Equal(500, m_host.Send("/agent.axd?a=1").Status);
        Assert.True(watch.ElapsedMilliseconds < 20000);
        m_host.StartDirector();
        // Several requests after the restart check that later ones reach the new Director too, not
        // only the first.
        for (int i = 0; i < 3; ++i)
            Assert.Contains("param: a=1\n", m_host.Send("/agent.axd?a=1").Text);
    }
}
