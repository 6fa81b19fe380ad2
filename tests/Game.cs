// Test harness: boots PrideRix through the player's own scene builders and runs player commands.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using JalraTra.Core.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
	// Boots from the base scene into a fresh (or the given) save folder until ScenarioView has started.
	public static string Boot(string save = null)
	{
		// Engine state is static, so it is reset on every boot and the tests run one at a time.
		EngineHost.Reset();
		// Resources are found relative to this source file, so the location does not depend on the
		// working directory.
		EngineHost.ResourcesRoot = Path.Combine(Path.GetDirectoryName(Source()), "..", "src", "Assets", "Resources");
		// Each boot without a save gets its own temp folder, so no save leaks between tests.
		save = save ?? Path.Combine(Path.GetTempPath(), "priderix-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(save);
		EngineHost.PersistentDataPath = save;
		Scenes.Register();
		SceneManager.LoadScene(Resources.Load<SceneManagementSettings>("PRSceneManagementSettings").BaseSceneName);
		// Steps at most 1800 frames, until the scenario view has a scenario and the scene loader
		// is idle.
		for (int frame = 0; frame < 60 * 30 && !Started; frame++)
		{
			EngineHost.Step();
		}
		Assert.True(Started, "the boot did not reach the scenario");
		return save;
	}

	private static string Source([CallerFilePath] string path = "")
	{
		return path;
	}

	public static bool Started
	{
		get
		{
			ScenarioView view = UnityEngine.Object.FindObjectOfType<ScenarioView>();
			return view != null && view.CurrentScenario != null && !SceneLoader.Instance.IsWorking;
		}
	}

	public static ScenarioInstance Scenario
	{
		get { return PrideRixSave.Instance.CurrentScenario; }
	}

	// Runs player command lines and returns what they printed.
	public static string Do(params string[] lines)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		// Commands print to the console. Their output is caught here, and the console is restored
		// in finally even when a command throws.
		Console.SetOut(output);
		try
		{
			foreach (string line in lines)
			{
				Program.Run(line);
			}
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}
}
