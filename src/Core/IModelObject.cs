namespace HcUtility.Core
{
    /// <summary>
    /// 模型对象的标记接口
    /// </summary>
    public interface IModelObject
    {
    }
}
