/*
 * Checks for a newer release. startUpdateCheck records the check time, sends a tracking event and
 * starts an asynchronous HTTP request, guarded by a 30-second thread-pool wait that aborts it.
 * updateCallback reads the response as an INI file, publishes the advertised version, download URL
 * and change log, and compares versions. Results are exposed only through State, which can change
 * on thread-pool threads; a failed, non-OK or timed-out request ends in ConnectionError.
 */
using ImmerseLib.Util;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ImmerseLib.ViewModel
{
	public class UpdateCheckViewModel : ViewModelBase
	{
		/// <summary>
		/// Location of the INI-format version description that updateCallback parses.
		/// </summary>
		private string updateURL = "https://updates.example/immersed_files/latest.cfg";

		private CheckingState _state;
		private HttpWebRequest request;
		public string DownloadUrl { get; private set; }
		public string UpdateVersion { get; private set; }
		public string ChangeLog { get; private set; }

		public CheckingState State
		{
			get { return _state; }
			set
			{
				_state = value;
				OnNotifyPropertyChanged("State");
			}
		}

		public void startUpdateCheck()
		{
			//save the last time we checked for updates
			AppSettings.instance.setValue("lastUpdChck", DateTime.Now);

			fireGATrackingEvent();

			State = CheckingState.Retrieving;
			
			try
			{
				request = (HttpWebRequest)WebRequest.Create(updateURL);
				RequestState state = new RequestState();
				state.request = request;

				IAsyncResult result = request.BeginGetResponse(updateCallback, state);

				// Waits once on the request's handle for up to 30 seconds; ReqTimeoutCallback acts
				// only if that time runs out.
				ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,
					new WaitOrTimerCallback(ReqTimeoutCallback), state,
					30 * 1000, true);
			}
			catch
			{
				State = CheckingState.ConnectionError;
			}
		}

		private void ReqTimeoutCallback(object state, bool timedOut)
		{
			if (timedOut)
			{
				
				RequestState rs = (RequestState)state;
				if (rs != null)
				{
					// Aborting makes the pending EndGetResponse throw, so updateCallback's catch
					// also ends in ConnectionError.
					rs.request.Abort();
				}

				State = CheckingState.ConnectionError;
				
			}
		}

		private void updateCallback(IAsyncResult result)
		{
			try
			{
				using (HttpWebResponse webRes = (HttpWebResponse)request.EndGetResponse(result))
				{
					if (webRes.StatusCode != HttpStatusCode.OK)
					{
						State = CheckingState.ConnectionError;
					}
					else
					{
						Nini.Config.IniConfigSource source = new Nini.Config.IniConfigSource();
						Nini.Config.IConfig cfg;
						Version currentversion = Utils.ApplicationAssembly.GetName().Version;
					
						source.Load(webRes.GetResponseStream());

						cfg = source.Configs["Version"];

						var majorVersion = cfg.GetInt("Major");
						var minorVersion = cfg.GetInt("Minor");
						var buildVersion = cfg.GetInt("Build");
						var revisionVersion = cfg.GetInt("Revision");
						UpdateVersion = String.Format("{0}.{1}.{2}", majorVersion, minorVersion, buildVersion);
						DownloadUrl = cfg.GetString("Url");
						// "<br>" markers in the change log become line breaks for display.
						ChangeLog = cfg.GetString("ChangeLog").Replace("<br>", Environment.NewLine);

						long updateVerNum = majorVersion * 100000000 + minorVersion * 1000000 + buildVersion * 10000 + revisionVersion * 100;
						long currentVerNum = currentversion.Major * 100000000 + currentversion.Minor * 1000000 + currentversion.Build * 10000 + currentversion.Revision * 100;

						if (updateVerNum > currentVerNum)
							State = CheckingState.UpdateExists;
						else
							State = CheckingState.NoUpdate;
					}
				}
			}
			catch
			{
				State = CheckingState.ConnectionError;
			}
		}

		private void fireGATrackingEvent()
		{
			GATrackingEvent trk = new GATrackingEvent("UpdateCheck");
			trk.Fire();
		}

		private class RequestState
		{
			public HttpWebRequest request;
		}
	}
}
