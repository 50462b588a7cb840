/*
 * The installer's entry to the shared TinyIoC container: registrations and resolves on
 * TinyIoCContainer.Current, under TinyIoC's own rules.
 */
namespace TinyIoC
{
	public class DI
	{
		public static DI Current { get; } = new DI();

		private static TinyIoCContainer Container => TinyIoCContainer.Current;

		public TinyIoCContainer.RegisterOptions Register<TInterface, TImpl>()
			where TInterface : class
			where TImpl : class, TInterface
		{
			return Container.Register<TInterface, TImpl>();
		}

		public TinyIoCContainer.RegisterOptions Register<T>() where T : class
		{
			return Container.Register<T>();
		}

		public TinyIoCContainer.RegisterOptions Register<T>(T instance) where T : class
		{
			return Container.Register(instance);
		}

		public T Resolve<T>() where T : class
		{
			return Container.Resolve<T>();
		}
	}
}
