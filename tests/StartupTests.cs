/*
 * Checks mod startup in two ways. In the test process, the log must hold the ready line and each
 * of the four target methods must carry a patch owned by the mod's Harmony ID. A separate dotnet
 * host run, in which the framework types are not found, must exit with code zero, print a skip
 * warning for each of the three framework patches and still log ready.
 */
using System.Diagnostics;
using System.IO;
using HarmonyLib;
using Verse;
using Xunit;

namespace MonoeyeGundam.Tests
{
    public class StartupTests
    {
        [Fact]
        public void Startup_logs_ready_and_leaves_the_four_patches_on_their_targets()
        {
            Assert.NotNull(Game.Root);
            Assert.Contains("[MonoeyeGundam] Ready.", Log.lines);
            // Owners lists every Harmony ID patching a method, so other mods patching the same
            // targets don't break the check.
            foreach (string target in new[]
            {
                "taranchuk_mechsuits.CompMechSuit:DrawStatBlock",
                "taranchuk_mechsuits.CompMechSuit:IsDraftableMechSuit",
                "RimWorld.CompProjectileInterceptor:PostDraw",
                "taranchuk_mechsuits.MechComponent:Draw",
            })
                Assert.Contains("com.monoeye.gundam.aeug", Harmony.GetPatchInfo(AccessTools.Method(target)).Owners);
        }

        [Fact]
        public void Without_the_framework_its_patches_warn_and_skip_and_ready_is_still_logged()
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Game.Root, RedirectStandardOutput = true };
            foreach (string arg in new[] { "exec", typeof(ModLoader).Assembly.Location, "stubs/RimWorld", "." })
                start.ArgumentList.Add(arg);
            using Process host = Process.Start(start);
            // Reading all output before WaitForExit keeps a full stdout pipe from stalling the
            // child process.
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();

            Assert.Equal(0, host.ExitCode);
            Assert.Contains("Warning: [MonoeyeGundam] CompMechSuit not found — stat gap patch skipped.", output);
            Assert.Contains("Warning: [MonoeyeGundam] CompMechSuit type not found — draft/power patch skipped.", output);
            Assert.Contains("Warning: [MonoeyeGundam] MechComponent type not found — toggle-hide patch skipped.", output);
            Assert.Contains("[MonoeyeGundam] Ready.", output);
        }
    }
}
