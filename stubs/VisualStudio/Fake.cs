// Visual Studio stand-in (stubs/VisualStudio): an EnvDTE object whose calls a handler answers, through
// RealProxy, so only the members the add-in calls need answers. It can be cast to any interface (Windows2,
// VSProject, ...); a member the handler does not know throws NotImplementedException.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
    internal delegate object Answer(string AMember, object[] AArgs);

    internal sealed class Fake : RealProxy, IRemotingTypeInfo
    {
        private readonly Answer Handler;

        private Fake(Type AType, Answer AHandler) : base(AType)
        {
            Handler = AHandler;
            TypeName = AType.FullName;
        }

        public static T Make<T>(Answer AHandler)
        {
            return (T)new Fake(typeof(T), AHandler).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage AMessage)
        {
            IMethodCallMessage Call = (IMethodCallMessage)AMessage;
            object[] Args = Call.Args;
            try
            {
                object Result;
                switch (Call.MethodName)
                {
                    case "Equals": Result = ReferenceEquals(GetTransparentProxy(), Args[0]); break;
                    case "GetHashCode": Result = RuntimeHelpers.GetHashCode(this); break;
                    case "ToString": Result = TypeName; break;
                    default: Result = Handler(Call.MethodName, Args); break;
                }
                return new ReturnMessage(Result, Args, Args.Length, Call.LogicalCallContext, Call);
            }
            catch (Exception Ex)
            {
                return new ReturnMessage(Ex is TargetInvocationException ? Ex.InnerException : Ex, Call);
            }
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type AType, object AObject)
        {
            return true;
        }

        public static Exception Unknown(string AMember)
        {
            return new NotImplementedException("The Visual Studio stand-in does not answer " + AMember);
        }
    }
}
