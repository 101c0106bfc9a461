/*
 * Wraps Sprite.Create to build sprites from textures, catching the ArgumentException it raises for
 * a bad rectangle. The one-argument form uses the whole texture with a bottom-left pivot and
 * returns null on that error. The two-argument form uses the given rectangle with a centred pivot
 * and, on that error, retries with the whole texture.
 */
using UnityEngine;

namespace Utils
{
    public class SpriteTool
    {
        /// <summary>
        /// テクスチャからスプライトを生成
        /// </summary>
        /// <returns>生成されたスプライト</returns>
        /// <param name="texture">スプライトがはめ込まれるテクスチャ</param>
        public static Sprite CreateSprite(Texture2D texture)
        {
            try
            {
                Rect textureRect = new Rect(0,
                                            0,
                                            texture.width,
                                            texture.height);
                // Vector2.zero puts the pivot at the sprite's bottom-left corner, unlike the
                // centred pivot of the other overload.
                return Sprite.Create(texture,
                                     textureRect,
                                     Vector2.zero);
            }
            catch(System.ArgumentException)
            {
                Debug.Log("texture size error");
                return null;
            }
        }

        /// <summary>
        /// テクスチャからスプライトを生成
        /// </summary>
        /// <returns>生成されたスプライト</returns>
        /// <param name="texture">スプライトがはめ込まれるテクスチャ</param>
        /// <param name="textureRect">スプライトを生成する際に使用する短形</param>
        public static Sprite CreateSprite(Texture2D texture, Rect textureRect)
        {
            try
            {
                // 中心がPivot(表示位置？)になるように
                return Sprite.Create(texture,
                                     textureRect,
                                     new Vector2(0.5f, 0.5f));
            }
            catch(System.ArgumentException)
            {
                Debug.Log("texture size error");
                // Falls back to the full texture: a 256 by 128 texture gives Rect(0, 0, 256, 128).
                // The retry is outside any try, so an error from it propagates to the caller.
                Rect rect = new Rect(0,
                                     0,
                                     texture.width,
                                     texture.height);
                // 中心がPivot(表示位置？)になるように
                return Sprite.Create(texture,
                                     rect,
                                     new Vector2(0.5f, 0.5f));
            }
        }

    }
}
