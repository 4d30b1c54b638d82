namespace SData.Utilities
{
    /// <summary>
    /// Размеры записей в разделах SPB
    /// </summary>
    public static class Constants
    {
        //запись ST (длина, адрес) и запись MS (to, from)
        public const int ST_LENGTH = 8;
        public const int INT_32_LENGTH = 4;
        //число int в записи ORIENT
        public const int NPAR_LENGTH = 24;
    }
}
