using System;
using System.Linq;
using System.Reflection;

namespace CollectionWeaver.Core
{
    /// <summary>
    /// Marks a class as an interceptor handler for automatic registration.
    /// Interceptor handlers should inherit from a specific interceptor type
    /// (e.g., <see cref="ListInterceptorHandler{T}"/>)
    /// and override methods like <c>ListInterceptorHandler{T}.OnListLoad</c>.
    /// You can override all methods or only specific events needed for your use case.
    /// After overriding the methods, use the class to register using the <see cref="InterceptorRegistry"/>
    /// for automatic hook registration without manual setup.
    /// </summary>
    /// <example>
    /// <code>
    /// [InterceptorHandler]
    /// public class ExampleListInterceptor : ListInterceptorHandler{int}
    /// {
    ///     public override List{int} OnListLoad(
    ///         List{int} originalList,
    ///         MethodInfo CallingMethod,
    ///         FieldInfo TargetFieldInfo,
    ///         LocalVariableInfo TargetLocalInfo,
    ///         MethodInfo TargetMethodInfo,
    ///         ParameterInfo TargetParameterInfo)
    ///     {
    ///         
    ///         // instance will get replaced with the returned object
    ///         return originalList;
    ///     }
    ///     
    ///     public override bool OnShouldIntercept(object instance)
    ///     {
    ///         // Filter instances at the start before calling the Harmony patch
    ///         return true;
    ///     }
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class InterceptorHandler : Attribute
    {
    }

    /// <summary>
    /// Registry for automatically discovering and registering interceptor handlers.
    /// </summary>
    public static class InterceptorRegistry
    {
        public static void RegisterFromAssembly(Assembly assembly)
        {
            if (assembly is null)
                throw new ArgumentNullException(nameof(assembly));

            // GetTypes can throw when some types fail to load. Here that propagates, while
            // RegisterFromAllAssemblies catches it and skips the assembly.
            var handlers = assembly.GetTypes().Where(IsInterceptorType);

            foreach (var handlerType in handlers)
                TryRegisterHandler(handlerType);
        }

        public static void RegisterFromAllAssemblies()
        {
            // Only assemblies already loaded when this is called are scanned.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    RegisterFromAssembly(assembly);
                }
                catch (Exception ex)
                {
                    Log.Debug($"Skipping assembly {assembly.GetName().Name}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// The attribute is not inherited, so a subclass of a marked handler needs its own
        /// [InterceptorHandler]. Abstract classes are skipped because they cannot be instantiated.
        /// </summary>
        private static bool IsInterceptorType(Type type)
            => type.IsClass && !type.IsAbstract && type.GetCustomAttribute<InterceptorHandler>() != null;

        private static void TryRegisterHandler(Type handlerType)
        {
            var interceptorBase = FindInterceptorBase(handlerType);
            if (interceptorBase is null)
            {
                Log.Warning($"{handlerType.Name} has [Interceptor] but does not inherit from a valid InterceptorHandler<T>");
                return;
            }

            var interceptorType = ResolveInterceptorType(interceptorBase);
            if (interceptorType is null)
            {
                Log.Warning($"No runtime interceptor found for {interceptorBase.Name}");
                return;
            }

            // RegisterHandler must be public and static. It is invoked with the handler instance
            // as its only argument.
            var registerMethod = interceptorType.GetMethod("RegisterHandler", BindingFlags.Public | BindingFlags.Static);

            if (registerMethod is null)
            {
                Log.Error($"Cannot access RegisterHandler method on {interceptorType.Name}");
                return;
            }

            RegisterHandler(registerMethod, handlerType, interceptorBase.GenericTypeArguments);
        }

        private static Type FindInterceptorBase(Type type)
        {
            // Starts at the base type and returns the nearest generic ancestor whose name ends in
            // "InterceptorHandler`1", whatever its namespace.
            for (var current = type.BaseType; current is not null; current = current.BaseType)
            {
                if (current.IsGenericType && current.Name.EndsWith("InterceptorHandler`1"))
                    return current;
            }
            return null;
        }

        private static Type ResolveInterceptorType(Type interceptorBase)
        {
            // Only ListInterceptorHandler`1 maps to a runtime interceptor. Other matching bases
            // end in the "No runtime interceptor" warning.
            Type template = interceptorBase.Name switch
            {
                "ListInterceptorHandler`1" => typeof(ListInterceptor<>),
                _ => null
            };

            // Closes the template over the base's type arguments, e.g. ListInterceptorHandler<int>
            // gives ListInterceptor<int>.
            return template?.MakeGenericType(interceptorBase.GenericTypeArguments);
        }

        private static void RegisterHandler(MethodInfo registerMethod, Type handlerType, Type[] genericArgs)
        {
            try
            {
                // The handler needs a public parameterless constructor; otherwise the exception is
                // caught below and logged as a failed registration.
                var handlerInstance = Activator.CreateInstance(handlerType);
                if (handlerInstance == null)
                {
                    Log.Error($"Activator.CreateInstance returned null for {handlerType.Name}");
                    return;
                }
                registerMethod.Invoke(null, new[] { handlerInstance });
                Log.Info($"Registered {handlerType.Name} for {string.Join(", ", genericArgs.Select(a => a.Name))}");
            }
            catch (Exception ex)
            {
                // Any failure in creating or registering a handler is logged, not rethrown, so one
                // bad handler does not stop the rest.
                Log.Error($"Failed to register {handlerType.Name}: {ex.Message}");
            }
        }
    }
}
