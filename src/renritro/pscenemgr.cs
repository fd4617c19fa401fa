/*
 * Schedules scene objects on a timeline and drives them from a clock that the caller passes in
 * each frame. Each registration fills parallel element and timeline slots, and extra timeline
 * slots can replay an already registered scene over another span. After start, each run call walks
 * the slots in index order. It calls InitScene when a slot's window opens, sets the scene's time
 * and calls Render on every call while the window is open, and calls Cleanup once its end has
 * passed.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace renritro
{
    public class pscenemgr
    {
        /// <summary>
        /// One scheduled run. nr indexes elements; start and stop are seconds from the timeline
        /// start, with stop already absolute; active is 1 while the window is open.
        /// </summary>
        public struct ptimeline
        {
            public int nr;
            public int active;
            public int param;
            public double start;
            public double stop;

        };

        public ptimeline[] timeline;
        public object[] elements;
        /// <summary>
        /// Next free index in both arrays; adding more than size entries throws
        /// IndexOutOfRangeException.
        /// </summary>
        private int pointer;
        private int obj_count;
        /// <summary>
        /// gtime holds the start of the last added entry, which is the base for the relative add
        /// methods.
        /// </summary>
        private double lenght, starttime,gtime;

        public int active;

        public pscenemgr(int size, float lenght1)
        {
            elements = new object[size];
            timeline = new ptimeline[size];
            active = 0;
            lenght = lenght1;
        }
        public int add_scene(object element, double start, double stop,int param)
        {
            elements[pointer] = element;
            (elements[pointer] as pscene).PrepareScene(param);
            
            timeline[pointer].nr = pointer;
            timeline[pointer].start = start;
            // stop arrives as a duration, so start 2 and stop 3 store an end of 5.
            timeline[pointer].stop = stop+start;
            timeline[pointer].param = param;
            timeline[pointer].active = 0;
            obj_count = pointer;
            pointer++;
            gtime = start;
            return pointer - 1;
        }
        /// <summary>
        /// Offsets from the previous entry's start, not its end: after an entry at 2, a start of 3
        /// here gives 5.
        /// </summary>
        public int add_scene_r(object element, double start, double stop, int param)//relative in time
        {
            gtime = start + gtime;  
            return add_scene(element, gtime, stop, param);
        }
        public int add_timeline_entry(int scenenr, double start, double stop, int param)
        {
            // This slot's own element stays unset; nr points run at the scene registered under
            // scenenr.
            timeline[pointer].nr = scenenr;
            timeline[pointer].start = start;
            timeline[pointer].stop = stop+start;
            timeline[pointer].param = param;
            timeline[pointer].active = 0;
            gtime = start;
            obj_count = pointer;
            pointer++;
            return pointer - 1;
        }
        public int add_timeline_entry_r(int scenenr, double start, double stop, int param)
        {
            gtime = start + gtime;
            return add_timeline_entry(scenenr, gtime, stop, param);
        }
       
       
        public void start(double time)
        {
            // Seconds on the caller's clock (the music's); the time passed to run must use the same clock.
            starttime = time;
            active = 1;
        }
        public void run(double time)
        {
            // Once elapsed time exceeds lenght, run does nothing further and calls no Cleanup for
            // entries still open.
            if ((time - starttime) > lenght)
                active = 0;
            
            if (active == 1)
            {
                // obj_count is the last used index. With nothing added it stays 0, and the default
                // entry at index 0, with start and stop both 0, never opens.
                for (int a = 0; a <= obj_count; a++)
                {
                    if (timeline[a].active == 1)
                    {
                        (elements[timeline[a].nr] as pscene).time = (float)(time - (elements[timeline[a].nr] as pscene).starttime);
                        (elements[timeline[a].nr] as pscene).Render(timeline[a].param);
                        // The scene still renders on the frame that reaches stop, before Cleanup
                        // runs.
                        if ((time - starttime) >= timeline[a].stop) //unmark scene state
                        {
                            timeline[a].active = 0;
                            (elements[timeline[a].nr] as pscene).Cleanup(timeline[a].param);
                        }
                    }
                    else
                    {
                        if ((time - starttime) >= timeline[a].start && (time - starttime) < timeline[a].stop)//mark scene state
                        {
                            // The scene's starttime is its scheduled start, not the frame time, so
                            // a late frame yields a time above zero: with starttime 10, start 4
                            // and time 14.02, the scene's time is 0.02.
                            timeline[a].active = 1;
                            (elements[timeline[a].nr] as pscene).starttime = (float)(starttime+timeline[a].start);
                            (elements[timeline[a].nr] as pscene).InitScene(timeline[a].param);
                            (elements[timeline[a].nr] as pscene).time = (float)(time - (elements[timeline[a].nr] as pscene).starttime);
                            (elements[timeline[a].nr] as pscene).Render(timeline[a].param);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only halts run; entry states and scenes are left as they are.
        /// </summary>
        public void stop()
        {
            active = 0;
        }
   
    }

   
  
   
}
