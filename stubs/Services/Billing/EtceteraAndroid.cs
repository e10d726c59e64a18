// Stand-in for Prime31's Etcetera for Android (native dialogs): no native progress dialog is ever
// shown here, so hiding it has nothing to close.
namespace Prime31
{
    public static class EtceteraAndroid
    {
        public static void hideProgressDialog()
        {
        }
    }
}
