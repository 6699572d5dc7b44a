// Stand-in for WebSave.AutoUpdateV1.0.exe, the maker's updater: another program, which VersionCheck.RunUpdate
// starts with the download address of the new version. It only says what it was given.
using System;

class AutoUpdate
{
    static void Main(string[] args)
    {
        Console.WriteLine("WebSave.AutoUpdateV1.0 stand-in, given: " + string.Join(" ", args));
    }
}
