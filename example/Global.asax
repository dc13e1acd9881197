<%@ Application Language="C#" %>
<%@ Assembly Name="Mono.WebServer2, Version=0.4.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756" %>
<%@ Import Namespace="Mono.WebServer" %>
<script runat="server">
    // Host side: a virtual path written with a backslash (~\_layouts) maps under the application's
    // folder, as IIS maps it; Mono's FastCGI server takes it for a rooted path under MONO_IOMAP.
    void Application_BeginRequest(object sender, EventArgs e)
    {
        MonoWorkerRequest worker = ((IServiceProvider)Context).GetService(typeof(HttpWorkerRequest)) as MonoWorkerRequest;
        if (worker != null) worker.MapPathEvent += MapBackslashPath;
    }

    void MapBackslashPath(object sender, MapPathEventArgs e)
    {
        if (e.Path.Contains("\\")) e.MappedPath = HttpRuntime.AppDomainAppPath + e.Path.TrimStart('/');
    }
</script>
