/*
 * Shows a dialog that lists the contacts of one customer account, as "first name last name -
 * email". Tapping a row stores that contact's name and email in the public properties, closes the
 * dialog and raises ContactSelected so the caller can read them.
 */
using System;
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using Nito.AsyncEx;
using SwatMobile.Droid.Repos;

namespace SwatMobile.Droid
{
    class ModalSelectContact : AppCompatDialogFragment
    {
        private string _customerId;
        public string SelectedContactName { get; private set; }
        public string SelectedContactEmail { get; private set; }

        public event Action ContactSelected;

        // Android recreates a restored fragment through this constructor; it then lists no contacts.
        public ModalSelectContact()
        {
        }

        public ModalSelectContact(string customerId)
        {
            _customerId = customerId;
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            // AsyncContext.Run blocks the calling thread until the repository query completes, so
            // the list is filled before the view is returned.
            CustomerContact[] _contacts = AsyncContext.Run(async () =>
            {
                return await DatasRepo.CustomerContactByAccount(_customerId);
            });

            View view = inflater.Inflate(Resource.Layout.activity_modal_list, container, false);

            ListView lst = view.FindViewById<ListView>(Resource.Id.lstEditContacts);

            var adapter = new ArrayAdapter<string>(view.Context,
                Android.Resource.Layout.SimpleListItem1,
                _contacts.Select(c => c.Prenom + " " + c.Nom + " - " + c.Email).ToArray()
            );

            lst.Adapter = adapter;

            lst.ItemClick += (sender, e) =>
            {
                // e.Position indexes _contacts directly, because the adapter was built from that
                // same array in the same order.
                var contact = _contacts[e.Position];

                SelectedContactName = contact.Prenom + " " + contact.Nom;
                SelectedContactEmail = contact.Email;
                // The name and email are set before ContactSelected is raised, so a subscriber
                // reads the tapped contact's values.
                Dismiss();
                ContactSelected?.Invoke();
            };

            return view;
        }
    }
}
