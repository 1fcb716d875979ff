using UnityEngine;

/// <summary>
/// Finds sprites by name in the sprite sheets under Resources.
/// </summary>
public class SpritesAtlas
{
    static SpritesAtlas instance;

    public static SpritesAtlas GetInstance()
    {
        if (instance == null)
        {
            instance = new SpritesAtlas();
        }
        return instance;
    }

    /// <summary>
    /// Returns the sprite named spriteName in Resources/atlasName, or null.
    /// </summary>
    public Sprite GetSprite(string atlasName, string spriteName)
    {
        foreach (Sprite sprite in Resources.LoadAll<Sprite>(atlasName))
        {
            if (sprite.name == spriteName)
            {
                return sprite;
            }
        }
        return null;
    }
}
