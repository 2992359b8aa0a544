/*
 * Holds a chapter's index and color, both set once by the constructor.
 */
using PureMVC.Interfaces;
using UnityEngine;

public class ChapterData {
    public int index;
    public Color color;

    public ChapterData(int _index, Color _color)
    {
        this.index = _index;
        this.color = _color;
    }
}
