// Stand-in for the in-app browser plugin (not the real plugin): opening a page prints its address, closing an open one prints that; no page is shown.
using System;

public static class InAppBrowser
{
    private static string openedURL;

    public static void OpenURL(string URL)
    {
        openedURL = URL;
        Console.WriteLine("OpenBrowser " + URL);
    }

    public static void CloseBrowser()
    {
        if (openedURL != null)
        {
            Console.WriteLine("CloseBrowser " + openedURL);
            openedURL = null;
        }
    }
}
