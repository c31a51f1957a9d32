// Stand-in of Android's (android.app) fragments for the phone stand-in: the transaction that puts
// a fragment on its activity and creates it.
using System.Collections.Generic;
using Android.OS;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
    }

    public sealed class FragmentManager : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly List<Fragment> pending = new List<Fragment>();

        internal FragmentManager(Activity activity) { this.activity = activity; }

        internal Fragment Shown { get; private set; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Enqueue(Fragment fragment) => pending.Add(fragment);

        public bool ExecutePendingTransactions()
        {
            bool any = pending.Count > 0;
            foreach (var fragment in pending.ToArray())
            {
                pending.Remove(fragment);
                fragment.Activity = activity;
                Shown = fragment;
                fragment.OnCreate(null);
            }
            return any;
        }
    }

    public sealed class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private Fragment fragment;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        /// <summary>
        /// The container id is ignored here; Android puts the fragment's view into that container.
        /// </summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            this.fragment = fragment;
            return this;
        }

        /// <summary>The transaction runs later on the UI thread, or at ExecutePendingTransactions.</summary>
        public int Commit()
        {
            manager.Enqueue(fragment);
            StandIn.Phone.Current.Post(() => manager.ExecutePendingTransactions());
            // Always 0 here; Android returns a negative number unless the transaction was added to
            // the back stack.
            return 0;
        }
    }
}
