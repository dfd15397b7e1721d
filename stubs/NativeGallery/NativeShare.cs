// Stand-in for the NativeShare plugin: sharing is reported as "[share] <file> subject=… text=…";
// the file stays where the game wrote it.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    readonly List<string> theFiles = new List<string>();
    string theSubject = "";
    string theText = "";

    public NativeShare AddFile(string filePath)
    {
        theFiles.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        theSubject = subject;
        return this;
    }

    public NativeShare SetText(string text)
    {
        theText = text;
        return this;
    }

    public void Share() => Engine.Report("share", string.Join(" ", theFiles) + " subject=" + theSubject + " text=" + theText);
}
