/*
 * Holds shared chapter data: a count set by SmoothScroll.Init, plus display names and hex title
 * colours looked up by 0-based chapter index.
 */
using UnityEngine;

public class ChapterModel : Singleton<ChapterModel>
{
    public int chapterCount;

    public string[] chapterNames = { "Dandelion", "Fall", "View", "Snow", "Twilight", "Bloom", "Canyon", "Flora", "Green", "Starlight" };

    public string[] chapterNameColors = { "4b6b16", "8c2400", "263b52", "5b1d61" };
}
