/*
 * Watches stream events from hosts over WebSockets and keeps per-channel counters and failure
 * counts. Start copies each enabled host's configured streams into its stream map keyed by id. It
 * then opens one socket per such host to its /control/event/ endpoint and starts a background loop
 * only if a socket was opened. Socket events reach the handlers with the Host as sender: messages
 * that pass a shape filter update the matching channel, and a closed socket is reopened after
 * ping_interval. Stop sets exiting first, closes and disposes the sockets under the list lock,
 * aborts the loop and empties the stream maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Windows.Forms;
using XmlCom;

using WebSocket4Net;
using SuperSocket.ClientEngine;

using System.Web.Script.Serialization;

namespace HostMonitor
{
    class CesboChecker
    {
        private Thread _thread;
        HostMonitor _form;

        /// <summary>
        /// Pairs each host with the socket opened for it, so Stop can walk it and close every
        /// socket. It is also the lock object shared by Stop and the reconnect in websocket_Closed,
        /// and it is assigned only in the constructor.
        /// </summary>
        List<KeyValuePair<Host, WebSocket>> websockets_list;

        /// <summary>
        /// Stop sets this before closing sockets, so the Closed events those closes raise return at
        /// once instead of scheduling a reconnect; Start clears it.
        /// </summary>
        bool exiting;
        public bool debug;

        public CesboChecker(HostMonitor form, bool _debug)
        {
            _form = form;
            websockets_list = new List<KeyValuePair<Host, WebSocket>>();
            debug = _debug;
        }


        public void Start()
        {
            exiting = false;

            if (_form == null)
            {
                return;
            }

	          if ( _form.sSetings.GroupsInfo.Count == 0)
		        {
			        return;
		        }

            // Fill in open websockets per host
            foreach (Group group in _form.sSetings.GroupsInfo)
            {
        		    foreach(Host h in group.HostsInfo)
		            {
                    if (h.status)
                    {
    			            // Hosts with no configured streams get no socket, so only hosts that
    			            // list streams are watched.
    			            if ( h.CesboStreams.Count > 0 ) 
    			            {    				
    				            foreach(cstream s in h.CesboStreams) 
    				            {
    					            // Keys the stream map by stream id so that an event's
    					            // channel_id finds its stream. Stop empties the map, so the
    					            // next Start can add the same ids again.
    					            h.streams.Add(s.id, s);
    				            }
                    
    				            // Open web socket for host
    				            open_wb(h);
    			            }			               
                    }   
		            }
            }

		        // Start Thread
		        if (websockets_list != null && websockets_list.Count  > 0)
		        {
			        // The loop thread starts only when at least one socket was opened; with none,
			        // _thread stays null and Stop skips the abort.
			        _thread = new Thread(Main);
			        _thread.Start();
		        }
            
	        }
        
        private void open_wb(Host h)
        {

            string origin = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0.2623.110 Safari/537.36";

            List<KeyValuePair<String,String>> cookies = new List<KeyValuePair<string, string>>();

            cookies.Add(new KeyValuePair<string, string>("Pragma", "no-cache"));
            cookies.Add(new KeyValuePair<string, string>("Cache-Control", "no-cache"));
            cookies.Add(new KeyValuePair<string, string>("Upgrade", "websocket"));

    		    WebSocket wb = new WebSocket("ws://" + h.hostname + ":" + h.cesboPort + "/control/event/", 
                                   "",
                                   null,
                                   cookies,
			               origin,
			               "",
			               WebSocketVersion.Rfc6455);


            // Each lambda drops the socket's own sender and passes the Host instead, which is why
            // every handler casts sender to Host.
            wb.Opened += (s, args) => websocket_Opened(h, args);
            wb.Error += (s, args) => websocket_Error(h, args);
            wb.Closed += (s, args) => websocket_Closed(h, args);
            wb.MessageReceived += (s, args) => websocket_MessageReceived(h, args);

            wb.Open();

            // h.wb keeps the latest socket for the host; the Opened and Closed handlers read it.
            h.wb = wb;

	        // Add to websockets list
	        websockets_list.Add(new KeyValuePair<Host, WebSocket>(h, wb));
        }



        public void Stop()
        {
            // Set first, so the Close calls below raise Closed events that return without
            // reconnecting.
            exiting = true;

            // Under the lock that a reconnect takes, so no socket is added while the list is walked.
            lock (websockets_list)
            {
                if (websockets_list != null && websockets_list.Count > 0)
                {
                    foreach (KeyValuePair<Host, WebSocket> wd in websockets_list)
                    {
                        wd.Value.Close();
                        wd.Value.Dispose();
                    }
                }
            }

            if (_thread != null)
            {
                // Abort raises ThreadAbortException in Main, which catches it and prints its
                // message.
                _thread.Abort();
            }

            if (websockets_list != null && websockets_list.Count > 0)
            {
                websockets_list.Clear();
            }

            // Clear cesboStreams
            foreach (Group group in _form.sSetings.GroupsInfo)
            {
                foreach (Host h in group.HostsInfo)
                {
                    // Start filled the map only for hosts with configured streams, so only those
                    // are cleared here.
                    if (h.CesboStreams.Count > 0 ) 
				    {
    				     h.streams.Clear();
				    }
                }
            }
            
            _thread = null;
        }

        private void Main()
        {
            try
            {
                // Each pass calls checkSockets, then busy-waits in 10 ms sleeps until
                // ping_interval milliseconds have passed on the tick counter.
                while (true)
                {
                    // Check all websockets
                    checkSockets();

                    long wait_till = Environment.TickCount + _form.sSetings.ping_interval;
                    while (Environment.TickCount < wait_till)
                    {
                        Thread.Sleep(10);
                    }
                }

            }
            catch (ThreadAbortException Exp)
            {
                Console.WriteLine(Exp.Message);
            }
        }

        private void checkSockets()
        {
        }


        // Triggered on websocket Open
        private void websocket_Opened(object sender, EventArgs e)
        {
            Host h = ((Host)sender);
            _log("Socket opened for host: " + h.hostname);

            if(h.wb.Handshaked){
                _log("Handshake Ok");
            }
            // Two auth-scope requests are sent as soon as the socket opens. Their replies arrive
            // through websocket_MessageReceived, whose filter drops any message lacking the stream
            // fields.
            h.wb.Send("{\"scope\":\"auth\",\"cmd\":\"key\"}");
            h.wb.Send("{\"scope\":\"auth\"}");
        }

        // Triggered on websocket Close
        private void websocket_Closed(object sender, EventArgs e)
        {

            if (exiting) return;

            Host h = ((Host)sender);         
            _log("Socket closed for host: " + h.hostname);

            // Waits ping_interval milliseconds on the socket's event thread before reconnecting,
            // so reconnect attempts for a host are spaced by at least that interval.
            System.Threading.Thread.Sleep(_form.sSetings.ping_interval);

            // Stop may have run during the sleep. The check and the reopen hold the lock that Stop
            // takes to close the sockets, so no socket is opened after Stop.
            lock (websockets_list)
            {
                if (exiting) return;

                // Reopens the existing socket first. If Open throws, open_wb builds a new socket,
                // replaces h.wb and appends it to websockets_list, where the old pair also stays,
                // so Stop closes both.
                if (!object.ReferenceEquals(h.wb, null))
                {
                    try
                    {
                        h.wb.Open();
                    }
                    catch (Exception exc)
                    {
                        open_wb( h );            
                        Console.WriteLine("Websocket_Closed: " + exc.Message);
                    }
                }
                else
                {
                    open_wb( h );
                }
            }
        }

        // Triggered on error
        private void websocket_Error(object sender, ErrorEventArgs e)
        {
            Host h = ((Host)sender);
            _log("ERR host: " + h.hostname + ":" + h.cesboPort + " Err_Msg: " + e.Exception.Message);
        }

        // Triggered on message from CESBO
        private void websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
		        try {
	
			        // Accepts only a single flat JSON object. It must contain channel_id,
			        // stream_event and bitrate, start with { and end with }, and hold no brackets
			        // and no "},{" in any of the listed spacings, so batched or nested events are
			        // dropped here.
			        if ( e.Message.Length > 0 && e.Message.Contains("channel_id") && e.Message.Contains("stream_event") && e.Message.Contains("bitrate") && e.Message.StartsWith("{") && e.Message.EndsWith("}") && !e.Message.Contains("},{") && !e.Message.Contains("} , {") && !e.Message.Contains("}, {") && !e.Message.Contains("} ,{") && !e.Message.Contains("[") && !e.Message.Contains("]"))
			        {
				
				        Host h = ((Host)sender);
				
				        JavaScriptSerializer jss = new JavaScriptSerializer();
				
				        // Every value is read as a string, and channel_id picks the stream from
				        // the map that Start filled. A missing field or a value int.Parse rejects
				        // lands in the catch and keeps whatever counters were already set.
				        Dictionary<string, string> fields = jss.Deserialize<Dictionary<string, string>>(e.Message);
				
				        if ( !fields.ContainsKey("channel_id") ) return;
				
				        cstream Channel = (cstream)h.streams[fields["channel_id"]];
				
				        // nr counts the events received for this channel.
				        Channel.nr++;
				        Channel.bitrate = int.Parse( fields["bitrate"] );
				        Channel.cc_error = int.Parse( fields["cc_error"] );
				        Channel.pes_error = int.Parse( fields["pes_error"] );
				        if ( String.Equals(fields["scrambled"], "true", StringComparison.OrdinalIgnoreCase) )
				        {
					        Channel.scrambled = true;
				        } else {
					        Channel.scrambled = false;
				        }
	
				        // && binds tighter than ||, so each line is its own clause: the alarm is
				        // on for the host, its condition is met, the channel is enabled and it is
				        // not master_disabled. Example: cc_alarm on, cc_error 3, status true and
				        // master_disabled false give failures+1 and a fresh down_time. A message
				        // matching no clause resets failures to 0.
				        if ( ( h.bitrate_alarm && Channel.bitrate == 0 ) && Channel.status && !Channel.master_disabled || 
						         ( h.cc_alarm && Channel.cc_error > 0 ) && Channel.status && !Channel.master_disabled ||
						         ( h.pes_alarm && Channel.pes_error > 0 ) && Channel.status && !Channel.master_disabled ||
						         ( h.scrambled_alarm && Channel.scrambled ) && Channel.status  && !Channel.master_disabled)
				        {
					        Channel.failures++;
					        Channel.down_time = DateTime.Now;
				        } else {					
					        Channel.failures = 0;
				        }
				
				
			        }
		
	
		        } catch(Exception Ce)	{
			         Console.WriteLine("MSG Length: " + e.Message.Length);
			        _log("Msg_Received: " + Ce.Message);
		        }
		
		
        }


	       // Log message to console
	        private void _log(string message)
	        {		
		        // Writes to the console only when debug was set.
		        if (debug)
		        {
                    Console.WriteLine(message);
		        }
	        }
    }
}
