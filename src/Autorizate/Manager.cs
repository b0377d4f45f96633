using System.Windows.Controls;

namespace Autorizate
{
    internal class Manager // Класс переходов
    {  // Навигатор на основное окно с фреймом 

        public static Frame MainFrame { get; set; }
    }
}
