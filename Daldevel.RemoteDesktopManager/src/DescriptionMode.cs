namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the description of an entry is: plain text (Default), formatted text (Rtf) or a link
    /// to a page (Url).
    /// </summary>
    public enum DescriptionMode
    {
        Default,
        Rtf,
        Url
    }
}
