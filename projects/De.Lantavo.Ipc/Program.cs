/*
 * Starts a windowless process that reads up to three optional positional arguments (an id, a name
 * prefix and a temp-folder path), sets up tracing and optionally redirects TEMP/TMP. It then
 * creates a ZendaZa from the prefix and id and keeps the process alive on a form-less message
 * loop. Startup failures are handed to the tracer, and teardown runs in a fixed order.
 */
namespace De.Lantavo.Ipc
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using De.DorraRo;

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Any argument that is not supplied stays an empty string.
            var id = string.Empty;
            if (args.Any())
            {
                id = args[0];
            }

            var gffPipeAndAppDomainNamePrefix = string.Empty;
            if (args.Count() > 1)
            {
                gffPipeAndAppDomainNamePrefix = args[1];
            }

            var tmpNewPath = string.Empty;
            if (args.Count() > 2)
            {
                tmpNewPath = args[2];
            }

            // Keeps only the text before the first dot, e.g. "abc.def" gives "abc"; an id with no
            // dot is kept whole.
            var fileNameAppendage = id == null ? null : id.Split('.').First();
            ApplicationContext tray = null;
            ZendaZa sc = null;
            try
            {
                // The tracer must be initialised before any TraceInfo call below.
                LantavoTracer.Init(new LantavoTracerCore(fileNameAppendage));
                LantavoTracer.TraceInfo("pipeId set to '{0}'", id);
                LantavoTracer.TraceInfo("gffPipeAndAppDomainNamePrefix set to '{0}'", gffPipeAndAppDomainNamePrefix);
                LantavoTracer.TraceInfo("tmpNewPath set to '{0}'", tmpNewPath);
                LantavoTracer.TraceInfo("fileNameAppendage: '{0}'", fileNameAppendage);

                if (!string.IsNullOrWhiteSpace(tmpNewPath))
                {
                    LantavoTracer.TraceInfo("TMP/TEMP set to '{0}'", tmpNewPath);
                    // Process-level only, so the parent environment is untouched; set before the
                    // environment trace so the new values get logged.
                    Environment.SetEnvironmentVariable("TEMP", tmpNewPath, EnvironmentVariableTarget.Process);
                    Environment.SetEnvironmentVariable("TMP", tmpNewPath, EnvironmentVariableTarget.Process);
                }
                LantavoTracerCore.TraceEnvironment(LantavoTraceLevels.Info, typeof(Program).Assembly);

                sc = new ZendaZa(gffPipeAndAppDomainNamePrefix, id);
                tray = new ApplicationContext();
                // Blocks until the message loop ends, since the context has no form.
                Application.Run(tray);
            }
            catch (Exception ex)
            {
                LantavoTracerCore.MainException(ex);
            }
            finally
            {
                if (sc != null)
                {
                    try
                    {
                        // Failures here are swallowed so the disposals and tracer shutdown below
                        // still run.
                        sc.Cleanup();
                    }
                    catch
                    {
                        // Nothing to do.
                    }
                }

                if (tray != null)
                {
                    tray.Dispose();
                }

                if (sc != null)
                {
                    sc.Dispose();
                }

                // Runs last so earlier teardown can still trace.
                LantavoTracer.Quit();
            }
        }
    }
}
