/*
 * Asks the user to pick a block reference and keeps asking until the picked block's name is a pipe
 * object name, then returns that prompt result.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using acMain;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;

namespace meldaNix.pxHelper
{
	public static class pxObjectHelper
	{
		public static PromptEntityResult EntselPipeObject(Transaction _tr, ref Editor _ed, string _Messgae)
		{
			
			bool _return = false;
			string _ErrMessage = "\nSie haben kein pipeObjekt gewählt! Erneut versuchen!";
			PromptEntityOptions _peo = new PromptEntityOptions(_Messgae);

			_peo.SetRejectMessage(_ErrMessage);
			_peo.AddAllowedClass(typeof(BlockReference), true);
			PromptEntityResult _per = _ed.GetEntity(_peo);
			// A cancelled or empty pick leaves at once with its result, while an error status or a
			// non-pipe block shows the error message and prompts again.
			while (!_return)
			{
				if (_per.Status == PromptStatus.OK)
				{
					var ent = (BlockReference)_tr.GetObject(_per.ObjectId, OpenMode.ForRead);
					if (pxObjectNames.IsPipeObjectName(ent.Name))
					{
						_return = true;
					}

					ent.Close();
				}
				else if (_per.Status != PromptStatus.Error)
				{
					return _per;
				}
				if (!_return)
				{
					_ed.WriteMessage(_ErrMessage);
					_per = _ed.GetEntity(_peo);
				}
			}
			return _per;
		}



    }
}
