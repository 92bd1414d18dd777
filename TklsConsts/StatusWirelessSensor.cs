using System;

namespace TklsConsts
{
    /// <summary>
    /// Sensor modes stored as one byte, numbered from 0 in declaration order, so reordering changes
    /// the wire values.
    /// </summary>
    public enum StatusWirelessSensor : Byte
    {
        /// <summary>
        /// защитный режим. Не реагирует ни на какие команды (даже на пробуждение магнитом) кроме загрузки Бутлодера и отключения защиты 
        /// </summary>
        DstDeactivate = 0,
        /// <summary>
        /// режим сна. Датчик только обнуляется приложением. Наклоны игнорируются
        /// </summary>
        DstOff,
        /// <summary>
        /// режим настройки. Датчик только отправляет команды конфигурации на сервер 
        /// </summary>
        DstConfigure,
        /// <summary>
        /// Режим взвешивания. В этом режиме сенсор опрашивается раз в 10сек
        /// </summary>
        DstTare,
        /// <summary>
        /// Режим отправки данных. В этом режиме происходит отправка контрольной точки
        /// </summary>
        DstWork
    }
}
