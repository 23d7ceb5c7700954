namespace Domain.Entities
{
    /// <summary>
    /// Enum numbers follow declaration order: Online 0, Offline 1, Deprecated 2.
    /// </summary>
    public enum TourBadgeState  
    {
        Online,     //может был скачан ранее
        Offline,    //уже был скачан
        Deprecated  //устаревший, обновление доступно для скачивания
    }
}
