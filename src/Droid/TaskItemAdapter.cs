/*
 * Binds InterTask items to editable rows. Each view holder writes the trimmed edited text back
 * into its bound task's Desc and raises its own TextChanged. The adapter relays that through its
 * TextChanged, so listeners can re-check IsEmpty after any edit.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SwatMobile.Droid
{
    public class TaskItemAdapter : RecyclerView.Adapter
    {
        IEnumerable<InterTask> _tasks;
        Activity _context;

        /// <summary>
        /// Also true for an empty list, since All holds vacuously.
        /// </summary>
        public bool IsEmpty => _tasks.All(t => string.IsNullOrWhiteSpace(t.Desc));
        
        public event Action TextChanged;

        /// <summary>
        /// Count and ElementAt re-enumerate the sequence on each call.
        /// </summary>
        public override int ItemCount => _tasks.Count();

        public TaskItemAdapter(Activity context, IEnumerable<InterTask> tasks)
        {
            _context = context;
            _tasks = tasks;
        }

        /// <summary>
        /// Ids are just positions.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as TaskItemViewHolder;
            var t = _tasks.ElementAt(position);
            
            // Set before Text because assigning Text fires AfterTextChanged, which writes into
            // TaskItem; otherwise a recycled holder would write this text into its previous task.
            vh.TaskItem = t;
            
            vh.iTaskLabel.Text = t.Desc;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.r_association_task, parent, false);
            var vh = new TaskItemViewHolder(v);
            // Subscribed once per created holder, not per bind.
            vh.TextChanged += Vh_TextChanged;
            return vh;
        }

        private void Vh_TextChanged()
        {
            TextChanged?.Invoke();
        }
    }

    public class TaskItemViewHolder : RecyclerView.ViewHolder
    {
        public InterTask TaskItem { get; set; }
        public EditText iTaskLabel { get; private set; }
        
        public event Action TextChanged;
        
        public TaskItemViewHolder(View view) : base(view)
        {
            iTaskLabel = view.FindViewById<EditText>(Resource.Id.TaskItemDesc);
            iTaskLabel.AfterTextChanged += ITaskLabel_AfterTextChanged;
        }

        private void ITaskLabel_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Stored trimmed, e.g. "  fix pump " becomes "fix pump", while the field keeps the
            // spaces.
            TaskItem.Desc = iTaskLabel.Text.Trim();
            TextChanged?.Invoke();
        }
    }
}
