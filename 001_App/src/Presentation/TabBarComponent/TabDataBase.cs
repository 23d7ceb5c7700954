namespace App.Presentation.TabBarComponent
{
    /// <summary>
    /// данные для таба
    /// </summary>
    public class TabDataBase
    {
    }
}
