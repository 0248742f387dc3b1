using System;
using System.Linq;

using Newtonsoft.Json;
using SQLite;
using System.Text.RegularExpressions;

namespace SwatMobile
{
    public class Inter
    {
        /// <summary>
        /// The database assigns Id on insert; UID is a separate Guid field kept alongside it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Guid UID { get; set; }
        public long Timestamp { get; set; }
        public long? Deleted { get; set; }
        public string _SignatureEncoded { get; set; }
        
        public string SignatureEncoded { get; set; }
        public string Subject { get; set; }
        public string TodoTasks { get; set; }
        /// <summary>
        /// The getter serializes the current Tasks on every read and the setter replaces Tasks. For
        /// example, one task with Desc "Pose" and AdditionalDuration 0 is stored as
        /// [{"Desc":"Pose","AdditionalDuration":0}].
        /// </summary>
        public string _Tasks_Serialized
        {
            get { return JsonConvert.SerializeObject(this.Tasks); }
            set { Tasks = JsonConvert.DeserializeObject<InterTask[]>(value); }
        }
        [Ignore]
        public InterTask[] Tasks { get; set; }
        public DateTime StartTime { get; set; }
        public int Duration { get; set; }
        public string Client { get; set; }
        public string CustomerCrmId { get; set; }
        public string Address { get; set; }
        public string Contact { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string TechId { get; set; }
        public string Commentaire { get; set; }
        public string Notes { get; set; }
        public string Contrat { get; set; }
        public string _Bon_Serialized
        {
            get { return JsonConvert.SerializeObject(this.Bon); }
            set { Bon = JsonConvert.DeserializeObject<BonInter>(value); }
        }
        [Ignore]
        public BonInter Bon { get; set; }
        public int Km { get; set; }
        public string _Materiel_Serialized
        {
            get { return JsonConvert.SerializeObject(this.Materiel); }
            set { Materiel = JsonConvert.DeserializeObject<MaterielLine[]>(value); }
        }
        [Ignore]
        public MaterielLine[] Materiel { get; set; }

        public Inter()
        {
            Tasks = new InterTask[0];
            Materiel = new MaterielLine[0];
        }

        /// <summary>
        /// The setter keeps the date and minutes, resets seconds to 0 and clamps the hour to 0 to
        /// 23. For example "25" becomes 23, and text that does not parse becomes 0 because TryParse
        /// yields 0.
        /// </summary>
        [Ignore]
        public string ArrivalTimeHours {
            get
            {
                return StartTime.Hour.ToString();
            }
            set
            {
                int tmp=0;
                int.TryParse(value, out tmp);
                if (tmp > 23) tmp = 23;
                if (tmp < 0) tmp = 0;
                StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, tmp, StartTime.Minute, 0);
            }
        }

        

        /// <summary>
        /// The getter pads to two digits, e.g. 5 gives "05". The setter works like ArrivalTimeHours
        /// but clamps to 0 to 59.
        /// </summary>
        [Ignore]
        public string ArrivalTimeMinutes {
            get
            {
                return StartTime.Minute.ToString("00");
            }
            set
            {
                int tmp = 0;
                int.TryParse(value, out tmp);
                if (tmp > 59) tmp = 59;
                if (tmp < 0) tmp = 0;
                StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, StartTime.Hour, tmp, 0);
            }
        }

        /// <summary>
        /// For example, 9:05 gives "9h05": hours are not padded, minutes are.
        /// </summary>
        [Ignore]
        public string ArrivalTimeString
        {
            get
            {
                return ArrivalTimeHours + "h" + ArrivalTimeMinutes.PadLeft(2, '0');
            }
        }
        [Ignore]
        public string StartTimeFormatted
        {
            get
            {
                return StartTime.ToString("HH:mm");
            }
        }

        /// <summary>
        /// Compares calendar dates in local time only, so any hour of the current day counts as
        /// Today.
        /// </summary>
        [Ignore]
        public TimeSituation TimeSituation
        {
            get
            {
                DateTime now = DateTime.Now.Date, interDate = StartTime.Date;
                if (interDate == now) return TimeSituation.Today;
                if (interDate < now) return TimeSituation.Past;
                return TimeSituation.Future;
            }
        }



        /// <summary>
        /// Indexed by DayOfWeek, which counts from Sunday = 0, so index 0 is "DIM".
        /// </summary>
        public static readonly string[] DayShorts = new string[] { "DIM", "LUN", "MAR", "MER", "JEU", "VEN", "SAM" };

        [Ignore]
        public string DayShort
        {
            get
            {
                return DayShorts[(int)StartTime.DayOfWeek];
            }
        }

        /// <summary>
        /// Duration is in minutes. The getter gives 125 as "2h05". The setter takes the first
        /// "digits h digits" match anywhere in the text, so "2h05" gives 125, while text without
        /// minutes, such as "2h", throws FormatException.
        /// </summary>
        [Ignore]
        public string DurationString
        {
            get
            {
                return new TimeSpan(0, Duration, 0).ToString("h\\hmm");
            }
            set
            {
                Match m = Regex.Match(value, "(?<h>[0-9]+)h(?<m>[0-9]+)");
                if (!m.Success)
                {
                    throw new FormatException();
                }

                int h = int.Parse(m.Groups["h"].Value);
                int mns = int.Parse(m.Groups["m"].Value);

                this.Duration = (int)new TimeSpan(h, mns, 0).TotalMinutes;
            }
        }


        /// <summary>
        /// compares todo-tasks to tasks
        /// useful to detect if todo-tasks were not converted to tasks yet
        /// </summary>
        /// <returns></returns>
        public bool TodoTasksIsTasks()
        {
            // Both empty counts as equal. Tasks with an empty Desc and blank todo lines are
            // skipped, and any AdditionalDuration that is not zero makes the comparison fail.
            if (Tasks.Length == 0 && string.IsNullOrEmpty(TodoTasks)) return true;
            // Exactly one of the two sides is empty, so they cannot match.
            if (Tasks.Length == 0 || string.IsNullOrEmpty(TodoTasks)) return false;

            string tasksStr = string.Join("~~", Tasks.Where(t=>!string.IsNullOrEmpty(t.Desc)).Select(t => t.Desc.ToLower().Trim() +"|"+t.AdditionalDuration.ToString()));
            string todotasksStr = string.Join("~~", TodoTasks.Split('\n').Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.ToLower().Trim()+"|0"));

            return tasksStr == todotasksStr;
        }
        public void TodoTasksToTasks()
        {
            Tasks = TodoTasks == null ? new InterTask[] { } : TodoTasks.Split('\n').Select(td => new InterTask { Desc = td.Trim() }).ToArray();
        }
    }

    /// <summary>
    /// Report form values held as plain strings and stored in the Inter row as one JSON text
    /// through _Bon_Serialized.
    /// </summary>
    public class BonInter
    {
        public string Client { get; set; }
        public string Interlocuteur { get; set; }
        public string EmailClient { get; set; }
        public string Tech { get; set; }
        public string Arrivee { get; set; }
        public string Date { get; set; }
        public string Duree { get; set; }
        public string Detail { get; set; }
        public string Signature { get; set; }
        public string Objet { get; set; }
        public string Materiel { get; set; }
        public string Commentaire { get; set; }
    }
    /// <summary>
    /// One task line, stored inside the Inter row's JSON task list.
    /// </summary>
    public class InterTask
    {
        public string Desc { get; set; }
        public int AdditionalDuration { get; set; }
    }
    /// <summary>
    /// One equipment line (quantity and label), stored inside the Inter row's JSON equipment list.
    /// </summary>
    public class MaterielLine
    {
        public int Qte { get; set; }
        public string Label { get; set; }
    }
}
