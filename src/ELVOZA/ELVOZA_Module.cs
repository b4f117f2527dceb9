/*
 * Attaches the header and rewrite handlers to every request in the application and sets the
 * certificate check that outgoing HTTPS requests, the proxied ones included, go through. Both
 * handler objects come from their configuration sections. On BeginRequest, the header fix-up runs
 * before URL rewriting because it is subscribed first.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace ELVOZA
{
  /************************************************************
   * Module Handler. Used to bind all other modules to HttpApplication
   ************************************************************/
  public class ELVOZA_Module : IHttpModule
  {
    public ELVOZA_Module()
    {
    }

    public virtual void Dispose()
    {
    }

    public virtual void Init(HttpApplication context)
    {
      // Validate server certificates of proxied requests
      ServicePointManager.CertificatePolicy = new ELVOZA_Policy();

      // GetAppConfig returns the object built by the section handler; for mod_rewrite that is the
      // ModRewrite instance itself.
      ModHeaders modHeaders = (ModHeaders)HttpContext.GetAppConfig("system.web/mod_headers");
      context.BeginRequest += new EventHandler(modHeaders.FixupHeaders);
      context.PreSendRequestHeaders += new EventHandler(modHeaders.FilterHeaders);

      ModRewrite modRewrite = (ModRewrite)HttpContext.GetAppConfig("system.web/mod_rewrite");
      context.BeginRequest += new EventHandler(modRewrite.FixupUrl);
    }
  }

  /************************************************************
   *  Certification validation mechanism
   ************************************************************/
  class ELVOZA_Policy : ICertificatePolicy
  {
    public ELVOZA_Policy()
    {
    }

    // Accepts a server certificate only when it passed validation,
    // without asking an interactive user.
    public virtual bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request,
                                              int certificateProblem)
    {
      // A zero problem code means validation reported no error; any nonzero code rejects the
      // connection.
      return certificateProblem == 0;
    }
  }
}
