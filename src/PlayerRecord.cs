/*
 * Plain data record for one player entry: a float score, text fields that start empty and an
 * expiry that starts at DateTime.MinValue, so no field starts out null.
 */
using System;

using UnityEngine;

internal sealed class PlayerRecord {
    internal float Score;
    internal string Name = string.Empty;
    internal string Title = string.Empty;
    internal string Description = string.Empty;
    internal string Url = string.Empty;
    internal string ImagePath = string.Empty;
    internal string Status = string.Empty;
    internal string Code = string.Empty;
    internal System.DateTime ExpiresAt = System.DateTime.MinValue;
    internal string Label = string.Empty;
    internal string Subtitle = string.Empty;
    internal string Footer = string.Empty;
    internal string Tag = string.Empty;
    internal string Note = string.Empty;
    internal string Extra = string.Empty;
}
