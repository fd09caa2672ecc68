using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Base of the tests that run the game: a fresh engine with its own data folder, and the game-server
	/// stand-in started once for the whole run, reached through the PADS_SERVER setting.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		/// <summary>
		/// One server serves every test. Parallel runs are off, so the lazy start and the
		/// environment variable are never raced.
		/// </summary>
		static PadsServer.Server server;
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "pads-test-" + Guid.NewGuid().ToString("N"));

		public static PadsServer.Server Server
		{
			get
			{
				if (server == null)
				{
					server = new PadsServer.Server();
					// Set before the first engine reset, so the game reads this address.
					Environment.SetEnvironmentVariable("PADS_SERVER", server.Start());
				}
				return server;
			}
		}

		protected GameTest()
		{
			_ = Server;
			Engine.Reset(DataPath);
		}

		public virtual void Dispose()
		{
			Engine.Reset(DataPath);
			// A folder that can't be deleted is left behind instead of failing the test.
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
