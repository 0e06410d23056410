using System;
using System.IO;

namespace Teltania.Web.Mvc
{
    /// <summary>
    /// What a view renderer needs: the view's name, its model and the writer it renders to.
    /// </summary>
    public class RenderArgs
    {
        private String mViewName;
        private object mModel;
        private TextWriter mWriter;

        public String ViewName
        {
            get { return mViewName; }
            set { mViewName = value; }
        }

        public object Model
        {
            get { return mModel; }
            set { mModel = value; }
        }

        public TextWriter Writer
        {
            get { return mWriter; }
            set { mWriter = value; }
        }
    }
}
