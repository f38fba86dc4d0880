using System.Web;

namespace Mirara.Utilities
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    public class IManageUser
    {
        public string UserId { get; set; }
        public string Account { get; set; }
        public string UserName { get; set; }
        public string ObjectId { get; set; }
        public bool IsSystem { get; set; }
    }

    public interface IManageProvider
    {
        /// <summary>
        /// The signed-in user; an empty user when nobody has signed in (the production-line service, background jobs).
        /// </summary>
        IManageUser Current();

        /// <summary>
        /// Sign-in hands the user over here.
        /// </summary>
        void AddCurrent(IManageUser user);
    }

    /// <summary>
    /// Keeps the user in the web session when there is one, else for the process.
    /// </summary>
    public class ManageProvider : IManageProvider
    {
        private const string SessionKey = "Mirara.ManageUser";
        private static IManageUser processUser;

        public static IManageProvider Provider { get; } = new ManageProvider();

        public IManageUser Current()
        {
            HttpContext context = HttpContext.Current;
            IManageUser user = context != null && context.Session != null ? context.Session[SessionKey] as IManageUser : processUser;
            return user ?? new IManageUser();
        }

        public void AddCurrent(IManageUser user)
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.Session != null)
            {
                context.Session[SessionKey] = user;
            }
            else
            {
                processUser = user;
            }
        }
    }
}
