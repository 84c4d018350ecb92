/*
 * Polls hosts of type SNMP on a background thread and records per-host and per-sub-entry failures.
 * Start runs Main, which repeats OneLoop and then waits snmp_interval. OneLoop starts one check
 * thread per eligible host while the slot count AsyncCount stays below snmp_threads. A slot is
 * taken under lock(this) together with setting the host's snmp_running, and release_Slot gives it
 * back only while snmp_running is set, so each slot is returned once. Check probes the host, reads
 * each entry by Get or Walk and compares values with the configured bounds; it then releases the
 * slot and clears the host's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Windows.Forms;

using XmlCom;
using SnmpSharpNet;


namespace HostMonitor
{
    class SnmpChecker
    {
	        public Thread _thread;
	        /// <summary>
	        /// Number of check slots in use, changed only under lock(this) and mirrored into
	        /// snmp_running_threads for the form; snmp_threads caps it.
	        /// </summary>
	        private int AsyncCount = 0;
	        HostMonitor _form;

	        public bool debug;
	        /// <summary>
	        /// Gates the busy-thread handling and the start of per-host check threads in OneLoop.
	        /// </summary>
	        public bool use_Thread = true;
	
	        public SnmpChecker(HostMonitor form, bool _debug)
	        {
                _form = form;
		        debug = _debug;

	        }

            private class SnmpResult
            {
                private Dictionary<string, walk_oid> _walk;
                private AsnType _get;
                public Dictionary<string, walk_oid> SnmpWalkItem {get {return _walk;} set{  _walk = value;}}
                public AsnType SnmpGetItem { get { return _get; } set { _get = value; } }
            }

            /// <summary>
            /// Carries the host into Check through the thread lambda in OneLoop.
            /// </summary>
            private class CheckHostEventArgs : EventArgs
            {
                private Host _item;
                public Host Item { get { return _item; } }

                public CheckHostEventArgs(Host item)
                {
                    _item = item;
                }
            }

            private delegate SnmpResult CheckHost(CheckHostEventArgs e);

	        public void Start()
	        {	
		        // Start main thread here 
		        _thread = new Thread(Main);
		        // Each Start makes a new main thread; Stop aborts it and sets _thread to null.
		        _thread.Start();			
		
	        }
	
	        public void Stop()
	        {
		        if ( !object.ReferenceEquals(_thread, null) )
		        {
                    // Per-host check threads are not aborted here. Clearing snmp_running takes
                    // back their slots: the next Start counts from 0, and a check still running
                    // does not decrement AsyncCount when it finishes.
                    foreach (Group group in _form.sSetings.GroupsInfo)
                    {
                        foreach (Host Item in group.HostsInfo)
                        {
                            Item.snmp_running = false;
                            // ping_failures is reset because OneLoop starts a check only for hosts
                            // with ping_failures at 0 or below.
                            Item.ping_failures = 0;
                        }
                    }

			        // Main catches the resulting ThreadAbortException and prints its message.
			        _thread.Abort();
		        }
		
		        _thread = null;
	        }

	        private void Main()
	        {		
		        try
		        {
			        lock(this)
			        {
				        // Counting restarts at 0 on each start. This pairs with Stop clearing
				        // snmp_running, so checks still running from before do not decrement the
				        // new count.
				        AsyncCount = 0;
			        }
			
			        while(true)
			        {
				        OneLoop();

				        // Wait to retest again
				        long wait_till = Environment.TickCount + _form.sSetings.snmp_interval;
				        // Busy-waits in 10 ms sleeps until snmp_interval milliseconds have passed
				        // on the tick counter, then runs the next pass.
				        while (Environment.TickCount < wait_till)
				        {
					        System.Threading.Thread.Sleep(10);
				        }	
			        }

		        } catch(ThreadAbortException Exp) {
                    Console.WriteLine(Exp.Message);
		        }        
	        }


	        private void OneLoop()
	        {
		        try
		        {
			        foreach (Group group in _form.sSetings.GroupsInfo)
			        {
				        foreach (Host item in group.HostsInfo)
				        {
					        // Only enabled hosts of type SNMP whose dependency has not failed are
					        // checked.
					        if (item.status && item.type == "SNMP" && !item.dep_failed)
					        {				
						
						        // A host whose check thread is still alive is skipped for up to
						        // five passes, counted in thread_busy. On the next pass with
						        // thread_busy at 5, the thread is aborted and its slot released,
						        // so a fresh check can start in the same pass. The thread is read
						        // once: the check clears item.Thread_snmp as it ends.
						        Thread busy = item.Thread_snmp;
						        if (use_Thread && !object.ReferenceEquals(busy, null) && busy.IsAlive)
						        {				
							        //Thread regasit, nu mai pornesc un thread 2 verificari. Facut pentru a elimina hanguri pe unele device-uri.
							        if ( item.thread_busy >= 5)
							        {
								        busy.Abort();
								
								        // The thread may have given its slot back already, as it ended.
								        release_Slot(item);
								        // release_Slot must come before clear_Thread. clear_Thread
								        // sets snmp_running false, and release_Slot decrements
								        // AsyncCount only while it is still true.
								        clear_Thread(item);

								        _log("Thread Triggered dispose [" + item.thread_busy + "]:" + item.description + " " + item.snmp_running.ToString());
								
							        } else {						
								        _log("Thread Host already running [" + item.thread_busy + "]:" + item.description + " " + item.snmp_running.ToString() + " State: " + busy.ThreadState.ToString());								
								        // Counts the passes in a row that found the thread alive;
								        // clear_Thread resets it to 0.
								        item.thread_busy++;
								        continue;
							        }
						        }
						
						
						        // A thread object that is not running, or never started, while
						        // snmp_running still holds a slot means Check did not reach its
						        // end. The slot is released and the thread cleared so the host can
						        // be checked again in this same pass.
						        if ( use_Thread && !object.ReferenceEquals(busy, null) && (busy.ThreadState == ThreadState.Stopped || busy.ThreadState == ThreadState.Aborted || busy.ThreadState == ThreadState.Unstarted) && item.snmp_running)
						        {
							        // Thread crapat fara sa ajunga la sfarsit da cumva. Facut pentru prevenirea inghetarii
							        release_Slot(item);
							        clear_Thread( item, false );	
							        _log("Abnormal dispose [" + item.thread_busy + "]:" + item.description + " " + item.snmp_running.ToString());							
						        }
						
						
						        // Blocks the whole pass, polling every 500 ms, until a check
						        // thread releases a slot; hosts later in the loop wait behind this
						        // one.
						        while (AsyncCount >= _form.sSetings.snmp_threads)
						        {
							        Thread.Sleep(500);
						        }
						

						        // Hosts with ping_failures above 0 are skipped and take no slot in
						        // this pass.
						        if (item.ping_failures <= 0) 
						        {
							        // Run this host
							        // Start thread here for snmp check
							
							        lock(this) {
								        // Checked again under the lock before the slot is taken,
								        // since the wait above reads AsyncCount without it.
								        if ( AsyncCount < _form.sSetings.snmp_threads ) {
									        AsyncCount = AsyncCount + 1;
									        _form.sSetings.snmp_running_threads = AsyncCount;
									        item.snmp_running = true;
									
									        // Instantiate new thread for CheckHost
									        // Start Thread AsyncCheck
									        if ( use_Thread && object.ReferenceEquals(item.Thread_snmp, null))
									        {
										        CheckHostEventArgs CHE = new CheckHostEventArgs(item);
										
										        item.Thread_snmp = new Thread(new ThreadStart(() => Check(CHE)));
										        item.Thread_snmp.Start();
									        }

								        }
							        }
						        }
					        }
				        }//foreach host			
			        }//foreach group

		        } catch ( Exception Exp ){
			        _log("Snmp Loop: " + Exp.Message);
		        }
	        }
	
	        /// <summary>
	        /// Gives the host's slot back, under the lock, only while snmp_running holds it: the main
	        /// loop's abort of a busy thread, or a Stop (the next Start counts from 0), may have taken
	        /// it back already.
	        /// </summary>
	        private void release_Slot(Host h)
	        {
		        lock(this)
		        {
			        if (h.snmp_running)
			        {
				        AsyncCount = AsyncCount - 1;
				        _form.sSetings.snmp_running_threads = AsyncCount;
			        }
			        h.snmp_running = false;
		        }
	        }

	        private void clear_Thread(Host h)
	        {
		        clear_Thread(h, false);
	        }
	
	        /// <summary>
	        /// Resets the host's thread bookkeeping. updateTime also stamps snmp_end_time, which
	        /// happens when Check ends or exits for a disabled host but not when OneLoop clears a
	        /// thread.
	        /// </summary>
	        private void clear_Thread(Host h, bool updateTime)
	        {
		        h.Thread_snmp = null;
		        h.thread_busy = 0;
		        h.snmp_running = false;
		        if ( updateTime )
		        {
			        h.snmp_end_time = DateTime.Now;
		        }
	        }
	

	        // Check SNMP host and sub-entrys
	        private SnmpResult Check (CheckHostEventArgs e)
	        {

		        try {

			        // snmp_finished is still false when the previous check did not reach its end,
			        // for example after OneLoop aborted it. That run counts as a failure and is
			        // logged to the main log as important.
			        if ( !e.Item.snmp_finished )
			        {
				        e.Item.snmp_failures = e.Item.snmp_failures + 1;
				        e.Item.down_time = DateTime.Now;
				        _log("Snmp for host " + e.Item.hostname + " did not finish correctly on previous run...", true, true);
			        }

			        // Cleared here and set true only at the exits below, so the next call can tell
			        // that a run was interrupted.
			        e.Item.snmp_finished = false;
			        e.Item.snmp_start_time = DateTime.Now;

			        // A host disabled since the pass began gives its slot back and exits without
			        // sending any SNMP request.
			        if ( !e.Item.status ) 
			        {
				        release_Slot(e.Item);
				        e.Item.snmp_finished = true;
				        clear_Thread(e.Item, true);
				        return null;
			        }

			        SnmpResult output = new SnmpResult();
			        // Defaults to Ver2, so snmp_version values other than 1, 2 or 3, such as 0,
			        // keep Ver2.
			        SnmpVersion ver = SnmpVersion.Ver2;

			        if (e.Item.snmp_version == 1)
			        {
				        ver = SnmpVersion.Ver1;
			        }
			        if (e.Item.snmp_version == 2)
			        {
				        ver = SnmpVersion.Ver2;
			        }
			        if (e.Item.snmp_version == 3)
			        {
				        ver = SnmpVersion.Ver3;
			        }

			        Snmp clientObj = new Snmp(e.Item.hostname, e.Item.snmp_port, e.Item.snmpCommunity, ver , 0, debug);

			        // Hosts with no entries skip all queries and go straight to the release at the
			        // end.
			        if ( e.Item.status && e.Item.EntrysInfo.Count > 0 )
			        {
				        // A Get on the host's own snmpOID serves as a probe. A non-null result
				        // resets snmp_failures and the entries are read; null counts one host
				        // failure.
				        AsnType probe = clientObj.SnmpGet(e.Item.snmpOID);

				        if (!object.ReferenceEquals(probe, null))
				        {
					        //
					        // "GET" Success
					        //

					        e.Item.snmp_failures = 0;

					        foreach (Entrys entry in e.Item.EntrysInfo)
					        {
						        if (entry.walk)
						        {
							        // WALK SNMP
							        Dictionary<string, walk_oid> rows = clientObj.SnmpWalk( entry.valueOID );

							        if ( !object.ReferenceEquals (rows, null))
							        {
    						        foreach (SubEntrys subs in entry.SubEntrysInfo)
								        {
									        walk_oid parsedData;
									        if (rows.TryGetValue(subs.entryOID, out parsedData))
									        {
										        // int.Parse throws on a non-integer value; the catch
										        // at the end then skips every entry not yet read.
										        subs.entryCurrentValue = int.Parse(parsedData.value.ToString());
                                                subs.nr++;

										        // && binds tighter than ||, so a value is out of
										        // range when it is below lowerThenValue while that
										        // is above 0, or above gratherThenValue while that
										        // is not 0. Example: with lower 10 and greater 0, a
										        // value of 5 fails; a value of 50 passes, since a
										        // greater of 0 disables the upper bound.
										        if (subs.entryCurrentValue < subs.lowerThenValue && subs.lowerThenValue > 0 || subs.entryCurrentValue > subs.gratherThenValue && subs.gratherThenValue != 0)
										        {
											        // down_time is set only on the first failure in a
											        // row, so it marks when the problem began.
											        if (subs.failures == 0)
											        {
												        subs.down_time = DateTime.Now;
											        }
											        subs.failures = subs.failures + 1;
										        }
										        else
										        {
											        // With autosense on, a sub-entry back within range
											        // is re-enabled; the plain Get branch below has no
											        // such step.
											        if ( !subs.status && _form.sSetings.autosense )
											        {
												        subs.status = true;
												        _log("Detected change in status for subelement " + subs.entryName + " from host " + e.Item.hostname, true, true);
											        }
                                                    subs.failures = 0;
										        }
									        }
								        }
                                    }
						        } else {
							        // REGULAR SNMP
							        AsnType result = clientObj.SnmpGet(entry.valueOID);
							        if ( !object.ReferenceEquals (result, null))
							        {
								        foreach(SubEntrys subs in entry.SubEntrysInfo)
								        {
									        int val = 0;
									        // Every sub-entry of a plain Get shares the one
									        // returned value. Text that is not an integer gives 0,
									        // which fails any lower bound above 0.
									        int.TryParse(result.ToString() , out val);
									        subs.entryCurrentValue = val;

                                            subs.nr++;

									        if (subs.entryCurrentValue < subs.lowerThenValue && subs.lowerThenValue > 0 || subs.entryCurrentValue > subs.gratherThenValue && subs.gratherThenValue != 0)
									        {
										        if (subs.failures == 0)
										        {
											        subs.down_time = DateTime.Now;
										        }
										        subs.failures = subs.failures + 1;
									        }
									        else
									        {
										        subs.failures = 0;
                                          } 
								        }
							        }
						        }//walk

					        }//foreach entry

				        }
				        else
				        {
					        //
					        // "GET" Failure
					        //
                            e.Item.snmp_failures = e.Item.snmp_failures + 1;
                            e.Item.down_time = DateTime.Now;
					        _log("Snmp failed: " + e.Item.hostname, true);
				        }

			        }//if status 

		        } catch ( Exception Exp){
			        _log("Snmp Check: " + Exp.Message, true);
		        }

		        // SNMP test finished; reached on every path out of the try, including after an exception.
		        release_Slot(e.Item);
		        e.Item.snmp_finished = true;
		        clear_Thread(e.Item, true);	
		        return null;			

	        }

            // Log message to console
            private void _log(string message)
            {
                _log(message, false);
            }        
            
            // Log message to console
            private void _log(string message, bool send_to_main_log)
            {
                _log(message, send_to_main_log, false);
            }
            

            private void _log(string message, bool send_to_main_log, bool ImportantErr)
            {

                if (debug)
                {
                    Console.WriteLine(message);
                }

                if (send_to_main_log)
                {
                    // Invoke runs form.log on the form's UI thread and blocks this thread until it
                    // returns.
                    _form.Invoke(new Action(() =>
                    {
                        _form.log(message, ImportantErr);
                    }));
                }
            }
    }
}
