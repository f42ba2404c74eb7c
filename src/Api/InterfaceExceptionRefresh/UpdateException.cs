/*
 * Exception that ThreadAccess raises when workers are still running after its wait.
 */
using System;

namespace SolneRo.Api.InterfaceExceptionRefresh
{
	class UpdateException:Exception
	{
		public UpdateException ()
		{
			
		}

		public override string ToString ()
		{
			return "数据库访问超时";
		}
	}
}
