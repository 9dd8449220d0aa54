namespace GallaZa.Bean
{
    /// <summary>
    /// A backend reply: {"code":0,"message":"...","data":...}; code 0 means success.
    /// </summary>
    public class APIBaseModel<T>
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        public bool IsSuccessed()
        {
            return Code == 0;
        }
    }
}
