using UnityEngine;
namespace Core.TourModules.DollhouseModule
{
    public static class DollhouseCameraCalculator
    {
        /// <summary>
        /// Returns Vector3.zero when the ray misses or only grazes the sphere, so callers cannot
        /// tell that from a real hit at the origin.
        /// </summary>
        public static Vector3 GetDollhouseTargetPoint(
            Vector3 cameraPosition,
            Vector3 viewDirection, 
            float fieldOfView, 
            float angleFor3RdPerson, 
            Vector3 sphereCenter,
            float sphereRadius) // возвращает местоположение камеры в 3-м лице (может вернуть ноль, если пересечения нет)
        {

            var targetDirection =
                GetTargetDirectionForDollhouse(viewDirection, angleFor3RdPerson); // получаем направление камеры


            // Distance at which a sphere of this radius fits the field of view: radius 5 at 60
            // degrees gives 5 / sin 30° = 10. This is then used as the ray sphere's radius around
            // the center.
            var distanceFromPlane = GetDistanceForDollhouseCamera(fieldOfView, sphereRadius); // получаем дистанцию камеры

            Vector3 target = Vector3.zero;
            
            // с помощью солвера считаем пересечение луча и сферы
            RaycastToSphereByMath(cameraPosition, targetDirection, sphereCenter, distanceFromPlane, ref target);

            return target;
        }

        // этот метод ставит камеру в параллели с осью обзора с дельтой.
        private static Vector3 GetTargetDirectionForDollhouse(Vector3 viewDir, float angle)
        {
            // Horizontal component of the view; its length shrinks as the view tilts and becomes
            // zero when looking straight up or down, which yields a zero direction.
            var IndependentViewDir = new Vector3(viewDir.x, 0, viewDir.z);

            var normal = Vector3.Cross(Vector3.up, viewDir);
            var projectedHorizontalRotation = Quaternion.AngleAxis(angle, normal);

            // Negated so the camera is placed behind the viewer, tilted by the given angle about
            // the horizontal axis.
            return (projectedHorizontalRotation * IndependentViewDir).normalized * -1;
        }

        private static float GetDistanceForDollhouseCamera(float fieldOfViewInDegrees, float sphereRadius)
        {
            var angleInRadians = fieldOfViewInDegrees * (Mathf.PI / 180f);
            return sphereRadius / Mathf.Sin(0.5f * angleInRadians);
        }

        private static void RaycastToSphereByMath(Vector3 rayOrigin, Vector3 rayDirection, Vector3 sphereCenter,
                                                  float sphereRadius, ref Vector3 solution)
        {
            /*
                Точка X(x, y, z) принадлежит сфере, если
                (x-c₁)² + (y-c₂)² + (z-c₃)² = r²
                Точка на луче задаётся как
                X = A+Bt (1), где
                    A(a₁, a₂, a₃) - начало луча,
                    B(b₁, b₂, b₃) - направление луча
                
                Подставляя (1) в уравнение сферы, получаем
                (a₁+b₁t-c₁)²+(a₂+b₂t-c₂)²+(a₃+b₃t-c₃)²-r² = 0
                - квадратное уравнение относительно t.
                
                Решая его, получаем 2 значения t; берём больший корень
                и по формуле (1) вычисляем точку на луче.
                */

            float c1 = sphereCenter.x;
            float c2 = sphereCenter.y;
            float c3 = sphereCenter.z;
            float a1 = rayOrigin.x;
            float a2 = rayOrigin.y;
            float a3 = rayOrigin.z;
            float b1 = rayDirection.x;
            float b2 = rayDirection.y;
            float b3 = rayDirection.z;
            // This is the length, not the squared length; it equals the quadratic's leading
            // coefficient only for unit directions, which the normalized input satisfies.
            float b_2 = rayDirection.magnitude;

            float param_B = 2 * (a1 * b1 + a2 * b2 + a3 * b3 - b1 * c1 - b2 * c2 - b3 * c3);
            float param_C = a1 * a1 - 2 * a1 * c1 + c1 * c1 +
                            a2 * a2 - 2 * a2 * c2 + c2 * c2 +
                            a3 * a3 - 2 * a3 * c3 + c3 * c3 -
                            sphereRadius * sphereRadius;
            // A zero direction makes the leading term zero and the division below non-finite.
            float D = param_B * param_B - 4 * b_2 * param_C;

            if (D < 0)
            {
                return; // no intersect
            }

            if (Mathf.Abs(D) < 0.0001f)
            {
                // Выходим, т. к это фактическое касание сферы
                // Если же мы не сделаем этого - то получим возможно
                // Пересечение с поверхностью, ближайшую к аппроксимированной сфере
                // Точке (которая тоже вернет не 0, но близкую к точке касании величину)
                // Таким образом, проверяем сами - не находимся ли мы на одной высоте с целевой сферой
                return;
            }

            // Larger root: the far intersection along the ray, so the camera ends on the side the
            // direction points to.
            float t1 = (-param_B + Mathf.Sqrt(D)) / (2 * b_2);

            // Equals rayOrigin + t1 * rayDirection.
            solution = rayOrigin * (1 - t1) + t1 * (rayOrigin + rayDirection);
        }
    }
}
