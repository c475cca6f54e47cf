/*
 * Groups tasks for display. Cancel passes to every member, and UpdateTimes writes the largest
 * remaining time among them into EstimateRemainTime as hh:mm:ss.
 */
using System.Collections.ObjectModel;
namespace VALMELOR.Logical
{
    public class TaskGroup : VALMELOR.Foundation.MVVM.ObservableModel
    {
        public long Pos64 { get; set; }
        public String? Locale { get; set; }
        public String? Name { get; set; }
        public ObservableCollection<Task> Tasks { get; set; } = new ObservableCollection<Task>();
        public TaskState State { get; set; }
        public String? EstimateRemainTime { get; set; }
        public object? Tag { get; set; }
        public void Cancel()
        {
            foreach (var t in Tasks)
            {
                t.Cancel();
            }
        }
        public void UpdateTimes()
        {
            long minPos64 = 100; long maxLeftTime = 0;
            // GetMinPos64 overwrites both seeds, so their starting values do not affect the
            // result.
            GetMinPos64(ref minPos64, ref maxLeftTime);
            if (maxLeftTime <= 0)
            {
                EstimateRemainTime = "";
                return;
            }
            var seconds = 0;
            // The round trip through a string rejects values above Int32.MaxValue, which then show
            // as 00:00:00. Example: a largest LeftTimeSeconds of 3725 gives 01:02:05.
            if (Int32.TryParse(maxLeftTime.ToString(), out seconds))
            {
                var timeSpan = new TimeSpan(0, 0, seconds);
                EstimateRemainTime = string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
            }
            else EstimateRemainTime = "00:00:00";
        }

        /// <summary>
        /// Sorting the collected copies picks the smallest Pos64 and the largest LeftTimeSeconds.
        /// With no tasks the results stay 100 and 0.
        /// </summary>
        public void GetMinPos64(ref long minPos64, ref long maxLeftTime)
        {
            minPos64 = 100; maxLeftTime = 0;
            List<long> pos64s = new List<long>();
            List<long> leftsecs = new List<long>();
            foreach (var t in Tasks)
            {
                pos64s.Add(t.Ctx.Pos64);
                leftsecs.Add(t.LeftTimeSeconds);
            }
            pos64s.Sort();
            leftsecs.Sort();
            if (pos64s.Count > 0)
                minPos64 = pos64s[0];
            if (leftsecs.Count > 0)
                maxLeftTime = leftsecs[leftsecs.Count - 1];
        }
    }
}
