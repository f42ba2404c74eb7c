/*
 * Runs a staggered retry for one data fetch: a coordinator thread starts up to threadCount
 * workers, waitingTime milliseconds apart, and each worker calls exHandling.GetData and passes the
 * result to UpdateJudgment. The first worker whose result is judged good sets UpdateSucceeded and
 * calls UpdateSuccess; the coordinator stops starting workers once that flag is set. Twenty
 * seconds after the last start, any worker still alive makes the coordinator raise
 * UpdateException, which it catches and logs. The constructor only stores settings; Start begins
 * the run.
 */
using System;
using System.Collections.Generic;

namespace SolneRo.Api.InterfaceExceptionRefresh
{
	/// <summary>
	/// 获取数据的线程
	/// </summary>
	internal class ThreadAccess
	{
		public ThreadAccess (IDataUnupdatedExceptionHandling exHandling,int threadCount,int waitingTime)
		{
			this.exHandling = exHandling;
			this.threadCount = threadCount;
			this.waitingTime = waitingTime;
		}

		public void Start ()
		{
			StartThread (exHandling,threadCount,waitingTime);
		}

		private event Action<String> EventDataReturn;

		IDataUnupdatedExceptionHandling exHandling;
		int  threadCount;
		int waitingTime;
		/// <summary>
		/// Only ever changes from false to true, so one instance performs one successful update; a
		/// second Start after success returns without starting workers.
		/// </summary>
		bool UpdateSucceeded = false;

		private void StartThread (IDataUnupdatedExceptionHandling exHandling,int threadCount,int waitingTime)
		{
			System.Threading.Thread t = new System.Threading.Thread ((() => {
				List<System.Threading.Thread> ths = new List<System.Threading.Thread> ();
				// With threadCount 3 and waitingTime 5000, workers start at 0 s, 5 s and 10 s and
				// the loop ends at 15 s; the alive check then runs at 35 s. An early return on
				// success skips that check entirely.
				for (int i = 0; i < threadCount; i++) {
					if (UpdateSucceeded) {
						return;
					}
					ths.Add (NewThread (exHandling));
					System.Diagnostics.Debug.WriteLine("数据更新异常保护线程启动 -" + i + "- 更新成功？："+ UpdateSucceeded + "！！！");
					System.Threading.Thread.Sleep (waitingTime);
				}
				System.Threading.Thread.Sleep (20000);
				try {
					FollowUpCommand (ths);
				} catch (UpdateException e) {
					//本线程抛出的异常无人能接，会结束整个程序，故记入日志
					Log.writer (e, "5");
				}
			}));
			t.IsBackground = true;
			t.Start ();
		}

		private void FollowUpCommand (List<System.Threading.Thread> threads)
		{
			// Find returns null, equal to default(Thread), when no thread is alive.
			if (threads.Find (i => i.IsAlive) != default(System.Threading.Thread)) {
				//抛出错误，数据访问超时
				throw new UpdateException();
			}
		}

		private System.Threading.Thread  NewThread (IDataUnupdatedExceptionHandling exHandling)
		{
			System.Threading.Thread t = new System.Threading.Thread ((() => {
				// Starts as an empty string, so when GetData throws, UpdateJudgment is still
				// called, with "" instead of real data.
				object returnData="";
				try {
					returnData = exHandling.GetData ();
				} catch (Exception e) {
					Log.writer (e, "5");
				}
				UpdateSuccessProcessing (exHandling ,returnData);
			}));
			t.IsBackground = true;
			t.Start ();
			return t;
		}

		private void UpdateSuccessProcessing (IDataUnupdatedExceptionHandling exHandling,Object data)
		{
			// The first check skips judging once another worker has won. UpdateJudgment runs
			// outside the lock so a slow judgment does not block other workers, and the flag is
			// checked again afterwards because a competing worker may have won meanwhile; this
			// keeps UpdateSuccess to at most one call.
			lock (this) {
				if (UpdateSucceeded) {
					return;
				}
			}

			bool success = exHandling.UpdateJudgment(data);
			lock (this) {
				if (!success || UpdateSucceeded) return;
				this.UpdateSucceeded = true;
			}
			exHandling.UpdateSuccess ();//更新成功

			System.Diagnostics.Debug.WriteLine ("数据更新成功！！！");

		}
	}
}
