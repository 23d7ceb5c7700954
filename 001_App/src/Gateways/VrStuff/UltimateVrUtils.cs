using Valve.VR;

namespace App.Gateways.VrStuff
{
    public static class UltimateVrUtils
    {
        /// <summary>
        /// Получить индекс контроллера.
        /// </summary>
        /// <param name="role">Роль контроллера.</param>
        public static uint GetControllerIndex(ETrackedControllerRole role)
        {
            return OpenVR.System.GetTrackedDeviceIndexForControllerRole(role);
        }

        /// <summary>
        /// Проверка на валидность индекса контроллера.
        /// </summary>
        /// <param name="index">Индекс контроллера.</param>
        public static bool GetControllerIndexIsValid(uint index)
        {
            // OpenVR returns this sentinel when no device currently holds the role.
            return index != OpenVR.k_unTrackedDeviceIndexInvalid;
        }

        /// <summary>
        /// Получить устройство контроллера.
        /// </summary>
        /// <param name="role">Роль контроллера.</param>
        public static SteamVR_Controller.Device GetControllerDevice(ETrackedControllerRole role)
        {
            // объявляем хранилище полученного индекса
            var index = GetControllerIndex(role);

            // если индекс валиден...
            if (GetControllerIndexIsValid(index))
            {
                // ...отдаём устройство.
                return SteamVR_Controller.Input((int) index);
            }

            // Callers get null when the role has no device, and must check for it.
            return null;
        }
    }
}
