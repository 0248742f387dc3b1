/*
 * RecyclerView adapter for the list of interventions. It binds each Inter to a row, colours the
 * row by its TimeSituation and shows a lock icon once the intervention is signed. It keeps one
 * selected position, which is highlighted, and raises ItemClick with the tapped position. Each
 * InterItemViewHolder reports taps back through the OnClick callback that the adapter gives it
 * when it creates the holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace SwatMobile.Droid
{
    public class InterItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Raised after the selection has been updated, with the adapter position of the tapped
        /// row.
        /// </summary>
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Taken from the row right after inflation, before it has been laid out.
        /// </summary>
        public int ItemHeight { get; private set; }

        /// <summary>
        /// ItemCount and every position lookup go through LINQ Count and ElementAt on this sequence
        /// at each call.
        /// </summary>
        IEnumerable<Inter> _inters;
        /// <summary>
        /// -1 means no row is selected; ResetSelection restores it.
        /// </summary>
        private int _selectedPosition = -1;
        Activity _context;

        public InterItemAdapter(Activity context, IEnumerable<Inter> inters)
        {
            _inters = inters;
            _context = context;
        }

        public override int ItemCount { get { return _inters.Count(); } }

        /// <summary>
        /// Redraws every row so that the previously selected row loses its highlight, then notifies
        /// listeners.
        /// </summary>
        void OnClick(int position)
        {
            _selectedPosition = position;
            NotifyDataSetChanged();
            ItemClick?.Invoke(this, position);
        }

        public Inter GetInterAt(int index)
        {
            return _inters.ElementAt(index);
        }

        /// <summary>
        /// Uses the intervention's own Id as the stable item id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return _inters.ElementAt(position).Id;
        }

        /// <summary>
        /// Rows are recycled, so every colour, background and visibility that any case changes is
        /// set again here for each position.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Inter _inter = _inters.ElementAt(position);
            InterItemViewHolder view_holder = holder as InterItemViewHolder;

            view_holder.iSubject.Text = _inter.Subject;
            view_holder.iClient.Text = _inter.Client;
            view_holder.iJour.Text = _inter.DayShort;
            view_holder.iHeure.Text = _inter.StartTimeFormatted;
            // Weekday name plus day/month in the current culture, uppercased.
            view_holder.iJourStr.Text = _inter.StartTime.ToString("dddd dd/MM").ToUpper();
            // The 0 km label is shown only for a signed intervention whose Km is exactly 0.
            view_holder.lbl0KM.Visibility = (_inter.SignatureEncoded != null && _inter.Km == 0) ? ViewStates.Visible : ViewStates.Gone;

            view_holder.ltContainer.SetBackgroundColor(Color.White);
            // Each of the three situations sets the colours of all five text views. Past also
            // greys the day badge background, while Today and Future give it a darker grey.
            switch (_inter.TimeSituation)
            {
                case TimeSituation.Past:
                    view_holder.iJour.SetTextColor(Color.LightGray);
                    view_holder.iJour.SetBackgroundColor(Color.ParseColor("#ffe4e4e4"));
                    view_holder.iJourStr.SetTextColor(Color.LightGray);
                    view_holder.iClient.SetTextColor(Color.LightGray);
                    view_holder.iHeure.SetTextColor(Color.LightGray);
                    view_holder.iSubject.SetTextColor(Color.LightGray);
                    break;
                case TimeSituation.Today:
                    view_holder.iClient.SetTextColor(Color.Rgb(0, 100, 190));
                    view_holder.iHeure.SetTextColor(Color.Rgb(0, 100, 190));
                    view_holder.iSubject.SetTextColor(Color.Rgb(0, 100, 190));
                    view_holder.iJour.SetTextColor(Color.Rgb(0, 100, 190));
                    view_holder.iJour.SetBackgroundColor(Color.ParseColor("#ffa6a6a6"));
                    view_holder.iJourStr.SetTextColor(Color.Rgb(0, 100, 190));
                    break;
                case TimeSituation.Future:
                    view_holder.iClient.SetTextColor(Color.Black);
                    view_holder.iHeure.SetTextColor(Color.Black);
                    view_holder.iSubject.SetTextColor(Color.Black);
                    view_holder.iJour.SetTextColor(Color.White);
                    view_holder.iJour.SetBackgroundColor(Color.ParseColor("#ffa6a6a6"));
                    view_holder.iJourStr.SetTextColor(Color.Black);
                    break;
            }
            // The selection highlight is applied to the whole row view.
            if (_selectedPosition == position)
                holder.ItemView.SetBackgroundColor(Color.WhiteSmoke);
            else
                holder.ItemView.SetBackgroundColor(Color.White);

            // A signed intervention shows the lock icon in place of the arrow.
            if (_inter.SignatureEncoded != null)
            {
                view_holder.icoArrow.Visibility = ViewStates.Gone;
                view_holder.icoLocked.Visibility = ViewStates.Visible;
            }
            else
            {
                view_holder.icoArrow.Visibility = ViewStates.Visible;
                view_holder.icoLocked.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The row is inflated without being attached to the parent, as RecyclerView requires, and
        /// the holder is handed OnClick as its tap callback.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.inter_item_row_layout, parent, false);

            var vh = new InterItemViewHolder(itemView, OnClick);
            ItemHeight = itemView.Height;
            return vh;
        }

        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);
        }

        /// <summary>
        /// Clears the highlight from all rows without raising ItemClick.
        /// </summary>
        public void ResetSelection()
        {
            _selectedPosition = -1;
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Looks up the row's subviews once, so binding does not search the layout each time.
    /// </summary>
    public class InterItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView iHeure { get; private set; }
        public TextView iClient { get; private set; }
        public TextView iSubject { get; private set; }
        public TextView iJour { get; private set; }
        public TextView iJourStr { get; private set; }
        public ImageView icoArrow { get; private set; }
        public ImageView icoLocked { get; private set; }
        public LinearLayout ltContainer { get; set; }
        public TextView lbl0KM { get; set; }

        public InterItemViewHolder(View view, Action<int> listener) : base(view)
        {
            iJour = view.FindViewById<TextView>(Resource.Id.iJour);
            iHeure = view.FindViewById<TextView>(Resource.Id.iHeure);
            iClient = view.FindViewById<TextView>(Resource.Id.iClient);
            iSubject = view.FindViewById<TextView>(Resource.Id.iSubject);
            iJourStr = view.FindViewById<TextView>(Resource.Id.iJourStr);
            icoArrow = view.FindViewById<ImageView>(Resource.Id.icoArrow);
            icoLocked = view.FindViewById<ImageView>(Resource.Id.icoLocked);
            ltContainer = view.FindViewById<LinearLayout>(Resource.Id.ltContainer);
            lbl0KM = view.FindViewById<TextView>(Resource.Id.lbl0KM);

            // LayoutPosition is read when the tap happens, so a recycled holder reports the
            // position it is showing now rather than the one it was created for.
            view.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }
}
