using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;
using OMSqlite2020a;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A fresh OM2020a.db, built by BuildOm2020a from the shipped script, in a temp folder that is
	/// the process-wide DataDirectory while the test runs.
	/// </summary>
	public abstract class TempDatabase : IDisposable
	{
		protected readonly string _dir;
		protected readonly string _db;

		protected TempDatabase()
		{
			_dir = Path.Combine(Path.GetTempPath(), "om2020a_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_dir);
			AppDomain.CurrentDomain.SetData("DataDirectory", _dir);
			_db = Path.Combine(_dir, "OM2020a.db");
			new BuildOm2020a(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BuildOM2020a.sql"), _db).BuildDb();
		}

		public void Dispose()
		{
			try { Directory.Delete(_dir, true); } catch (IOException) { }
		}

		protected static Guid Id(string name)
		{
			using (var ent = new OM2020Entities())
				return ent.Minilabs.Single(p => p.Name == name).MinilabId;
		}

		/// <summary>
		/// Selects the output as the settings tree does and waits until the view data has loaded.
		/// </summary>
		protected static async Task Select(INotifyPropertyChanged viewData, string type, string name)
		{
			var loaded = new TaskCompletionSource<bool>();
			PropertyChangedEventHandler handler = (s, e) => { if (e.PropertyName == null) loaded.TrySetResult(true); };
			viewData.PropertyChanged += handler;
			OutputNameShare.OnNameSetting(new OutputEventArgs { MinilabType = type, Name = name, MinilabId = Id(name) });
			Assert.Same(loaded.Task, await Task.WhenAny(loaded.Task, Task.Delay(20000)));
			viewData.PropertyChanged -= handler;
		}
	}
}
