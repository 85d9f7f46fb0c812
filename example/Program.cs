/*
 * Plays the host's part: sets the project, registers the module's block and the host's utility
 * block, asks the block for its view, joins the view to the block, hands it the session and shows
 * it in a window titled with the view's tab name. Arguments: [ISP name] [sensor type].
 */
using System;
using System.Windows;
using ChromatixFramework;

namespace JPGSimulationExample
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application app = new Application();

            ChromatixProject project = new ChromatixProject();
            project.ISPName = args.Length > 0 ? args[0] : "ISP";
            project.SensorType = args.Length > 1 ? args[1] : "Bayer";
            ChromatixMain.Instance.Project = project;

            ISPBlockModule block = (ISPBlockModule)new JPGSimulation.EntryPoint().GetModule();
            ModuleManager.Instance.RegisterModule(block);
            ModuleManager.Instance.RegisterModule(new ModuleUtils.ModuleUtilsBlock());

            ChromatixView view = block.OnGetView(0);
            view.Model = block.Model;
            view.Module = block;
            view.OnCreate();
            view.OnSessionChanged(ModuleManager.Instance.Session);

            Window window = new Window();
            window.Title = block.Views[0].TabName;
            window.Content = view;
            app.Run(window);
        }
    }
}
