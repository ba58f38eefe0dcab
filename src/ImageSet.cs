using System;
using UnityEngine;

/// <summary>
/// A set of sector background images (Predefinitions.bgImageSets).
/// </summary>
[Serializable]
public class ImageSet
{
    public string setName;
    public Sprite[] images = new Sprite[0];
}
