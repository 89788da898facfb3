/*
 * Routes debug messages to a logger from gs.LoggerFactory, cached per type in a dictionary so each
 * type's logger is created once. Every Debug overload carries Conditional("UNITY_DEBUG"), so
 * without that symbol the calls, including evaluation of their arguments, are removed at compile
 * time. The generic overloads key the logger on the compile-time TSource, not the sender's runtime
 * type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Core.Logging
{
	public static class GSLog
	{
		private static readonly Dictionary<Type, gs.log.Logger> loggers = new Dictionary<Type, gs.log.Logger>();

		[Conditional( "UNITY_DEBUG" )]
		public static void Debug<TSource>( TSource sender, string format, params object[ ] args )
		{
			GetLogger( typeof( TSource ) ).Debug( format, args );
		}

		[Conditional( "UNITY_DEBUG" )]
		public static void Debug( gs.log.Logger logger, string format, params object[ ] args )
		{
			logger.Debug( format, args );
		}

		[Conditional( "UNITY_DEBUG" )]
		public static void Debug<TSource>( TSource sender, string message )
		{
			GetLogger( typeof( TSource ) ).Debug( message );
		}

		[Conditional( "UNITY_DEBUG" )]
		public static void Debug( gs.log.Logger logger, string message )
		{
			logger.Debug( message );
		}

		private static gs.log.Logger GetLogger( Type type )
		{
			gs.log.Logger logger;

			if ( !loggers.TryGetValue( type, out logger ) )
			{
				logger = gs.LoggerFactory.GetLogger( type );

				loggers[ type ] = logger;
			}

			return logger;
		}
	}
}
