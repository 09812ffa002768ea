/*
 * Lets ASP.NET MVC create and release controllers through a Castle kernel, so controller
 * constructor dependencies come from the container. Release goes to the same kernel that resolved
 * the controller.
 */
namespace SolroTec.Infrastructure
{
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;

    using Castle.MicroKernel;

    public class WindsorControllerFactory : DefaultControllerFactory
    {
        private readonly IKernel kernel;

        public WindsorControllerFactory(IKernel kernel)
        {
            this.kernel = kernel;
        }

        public override void ReleaseController(IController controller)
        {
            this.kernel.ReleaseComponent(controller);
        }

        protected override IController GetControllerInstance(RequestContext requestContext, System.Type controllerType)
        {
            if (controllerType == null)
            {
                // A null type means routing found no matching controller; this answers 404 with
                // the requested path instead of failing at Resolve.
                throw new HttpException(404, string.Format("The controller for path '{0}' could not be found.", requestContext.HttpContext.Request.Path));
            }

            return (IController)this.kernel.Resolve(controllerType);
        }
    }
}
