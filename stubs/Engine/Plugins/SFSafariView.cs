// Stand-in for the iOS SFSafariViewController bridge plug-in (web login page shown in-app): there is no in-app browser here,
// web pages open through Application.OpenURL, so there is nothing to dismiss.
public static class SFSafariView
{
    public static void Dismiss()
    {
    }
}
