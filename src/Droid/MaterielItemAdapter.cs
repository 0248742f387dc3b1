/*
 * Edits a list of material lines in place through a RecyclerView whose rows pair a quantity field
 * with an autocompleting label field. Holders are recycled, so OnBindViewHolder points each holder
 * at the line it now shows, and the holder's text handlers write every edit straight into that
 * line. Each edit reaches the adapter's single ItemChanged event through the holder's TextChanged.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using SwatMobile.Droid.Repos;

namespace SwatMobile.Droid
{
    public class MaterielItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The caller's list itself, so the lines the holders edit are the caller's MaterielLine
        /// objects.
        /// </summary>
        List<MaterielLine> _materiels;
        Activity _context;
        // Labels of the catalogue downloaded by the sync, offered as suggestions on every row.
        ArrayAdapter<string> _labels;

        public event Action ItemChanged;

        /// <summary>
        /// Every line of the list, blank ones included.
        /// </summary>
        public MaterielLine[] Materiels => _materiels.ToArray();

        public override int ItemCount => _materiels.Count;

        public MaterielItemAdapter(Activity context, List<MaterielLine> materiels)
        {
            _context = context;
            _materiels = materiels;
            // The catalogue is read once, when the adapter is built, and this one ArrayAdapter is
            // shared by every row.
            _labels = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleDropDownItem1Line, DatasRepo.MaterielGetAll().Select(m => m.Label).ToArray());
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as MaterielItemViewHolder;
            var m = _materiels[position];

            // The bound line is swapped before the fields are set, as their change handlers write
            // into it.
            vh.Materiel = m;

            // Setting Text raises the AfterTextChanged handlers, which write back into m: a Qte of
            // -2 shows as an empty field, which the handler then stores as 0.
            vh.iQte.Text = m.Qte > 0 ? m.Qte.ToString() : "";
            vh.iLabel.Text = m.Label;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.r_materiel_item, parent, false);
            var vh = new MaterielItemViewHolder(v, _labels);
            vh.TextChanged += () => ItemChanged?.Invoke();
            return vh;
        }
    }

    public class MaterielItemViewHolder : RecyclerView.ViewHolder
    {
        public MaterielLine Materiel { get; set; }
        public EditText iQte { get; private set; }
        public AutoCompleteTextView iLabel { get; private set; }

        public event Action TextChanged;

        public MaterielItemViewHolder(View view, ArrayAdapter<string> labels) : base(view)
        {
            iQte = view.FindViewById<EditText>(Resource.Id.MaterielItemQte);
            iLabel = view.FindViewById<AutoCompleteTextView>(Resource.Id.MaterielItemLabel);
            iLabel.Adapter = labels;
            iQte.AfterTextChanged += IQte_AfterTextChanged;
            iLabel.AfterTextChanged += ILabel_AfterTextChanged;
        }

        private void IQte_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Text that does not parse counts as 0.
            int qte = 0;
            // For example "007" gives 7, while "", "abc" or a number beyond the int range gives 0.
            int.TryParse(iQte.Text, out qte);
            Materiel.Qte = qte;
            TextChanged?.Invoke();
        }

        private void ILabel_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Only the stored label is trimmed: typing " Joint " stores "Joint" while the field
            // still shows the spaces.
            Materiel.Label = iLabel.Text.Trim();
            TextChanged?.Invoke();
        }
    }
}
