using Scripting.CCS;
namespace PrineVia
{
    /// <summary>
    /// Базовый класс для обёрток СОМ-объектов
    /// </summary>
    public class CarmaCOMObject
    {
        private CarmaCryptoServiceContext context = null;        

        public CarmaCOMObject()
        {
        }
        internal CarmaCOMObject(CarmaCryptoServiceContext ctx)
        {
            context = ctx;
        }

        /// <summary>
        /// Так как все обращения из кода .NET уже идут к уже инициализированным объектам,
        /// необходимо "перекрывать" всю открытую функциональность инициализацией перед вызовом
        /// </summary>
        protected void CheckCtx()
        {
            // Only an attached context that is not yet initialized triggers Init; a wrapper built
            // with the public constructor has no context, so this check never initializes anything
            // for it.
            if (context != null && context.initialized == false)
                context.Init();                
        }
    }
}
