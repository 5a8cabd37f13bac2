using System.Collections.Generic;
using System.Linq;
using DraleRen.Helpers;
using DraleRen.Models;
using Xunit;

namespace DraleRen.Tests
{
    public class ModulesOrderHelperTests
    {
        private static List<Module> Modules(params string[] names) => names.Select(x => new Module { Name = x }).ToList();

        [Fact]
        public void InstallationPutsKernelLastAndLeavesTheCallersList()
        {
            var modules = Modules("Kernel", "kerneldeps", "help");

            var ordered = ModulesOrderHelper.ChangeOrderForInstallation(modules);

            Assert.Equal(new[] { "kerneldeps", "help", "Kernel" }, ordered.Select(x => x.Name));
            Assert.Equal(new[] { "Kernel", "kerneldeps", "help" }, modules.Select(x => x.Name));
        }

        [Fact]
        public void UninstallationPutsKerneldepsLast()
        {
            var modules = new List<InstalledModule>
            {
                new InstalledModule { Name = "kerneldeps" },
                new InstalledModule { Name = "kernel" },
                new InstalledModule { Name = "help" }
            };

            var ordered = ModulesOrderHelper.ChangeOrderForUninstallation(modules);

            Assert.Equal(new[] { "kernel", "help", "kerneldeps" }, ordered.Select(x => x.Name));
        }

        [Fact]
        public void ListWithoutTheModuleComesBackUnchanged()
        {
            var modules = Modules("help", "projects");

            Assert.Equal(new[] { "help", "projects" }, ModulesOrderHelper.ChangeOrderForInstallation(modules).Select(x => x.Name));
            Assert.Equal(new[] { "help" }, ModulesOrderHelper.ChangeOrderForUninstallation(new List<InstalledModule> { new InstalledModule { Name = "help" } }).Select(x => x.Name));
        }
    }
}
