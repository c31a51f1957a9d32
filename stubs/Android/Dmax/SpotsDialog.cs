// Stand-in of the SpotsDialog progress dialog (Dmax.Dialog) for the phone stand-in: an alert
// dialog that shows its message while work goes on.
using Android.Content;

namespace Dmax.Dialog
{
    public class SpotsDialog : Android.App.AlertDialog
    {
        public SpotsDialog(Context context, string message) : base(context)
        {
            SetMessage(message);
        }
    }
}
