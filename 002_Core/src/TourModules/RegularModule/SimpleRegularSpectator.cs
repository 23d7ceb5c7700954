/*
 * Turns 2D drag input into yaw and pitch of the spectator, keeping the pitch within 60 degrees of
 * the horizon in either direction.
 */
using Core.TourBuilder.Spectators;
using UnityEngine;

namespace Core.TourModules.RegularModule
{
    /// <summary>
    /// Простое управление наблюдателем для сферической панорамы.
    /// </summary>
    public class SimpleRegularSpectator : BaseSpectator
    {
        // положения наблюдателя на сфере
        private const float UpLimit = 300f;
        /// <summary>
        /// Unity reports pitch as 0 to 360, so 0..60 is looking down and 300..360 is looking up.
        /// </summary>
        private const float DownLimit = 60f;

        public const float RotFactor = 0.1f;

        public void LayOnHorizontalPlane()
        {
            var euler = this.transform.rotation.eulerAngles;
            euler.x = 0;
            this.transform.rotation = Quaternion.Euler(euler);
        }

        public void Set(Vector3 position, Quaternion rotation)
        {
            this.transform.position = position;
            this.transform.rotation = rotation;
        }

        public void Rotate(Vector2 amount)
        {
            var euler = this.transform.rotation.eulerAngles;

            // Horizontal input turns the view and vertical input tilts it, each scaled by 0.1: a
            // drag of 50 gives 5 degrees.
            euler.y += -amount.x * RotFactor;
            euler.x += amount.y * RotFactor;

            this.transform.rotation = Quaternion.Euler(ClampRotation(euler));
        }

        private static Vector3 ClampRotation(Vector3 euler)
        {
            var up = euler.x >= UpLimit;
            var down = euler.x <= DownLimit;

            if (up || down)
            {
                return euler;
            }

            // если мы на середине перехода то - определяем, в какою сторону курсор 
            // и устанавливаем на крайнее направление
            euler.x = euler.x > 180 ? UpLimit : DownLimit;

            return euler;
        }
    }
}
