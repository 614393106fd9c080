using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Gy;
using ZENLEREX.Win.Common;

public class Gy_UserPostTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly List<string> messages = new List<string>();
    private readonly Timer closer = new Timer { Interval = 50 };
    private Gy_UserPost form;

    public Gy_UserPostTests()
    {
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.xml"), Path.Combine(folder, "Sample.xml"));
        StaticVariable.MessageBoxTitle = "系统提示";
        StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(folder);
        // Message boxes are modal: the timer ticks inside their loop, notes their text and closes them.
        closer.Tick += delegate
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "系统提示").ToList())
            {
                messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Close();
            }
        };
        closer.Start();
    }

    public void Dispose()
    {
        closer.Dispose();
        if (form != null)
            form.Dispose();
        Directory.Delete(folder, true);
    }

    private void Open(string account)
    {
        form = new Gy_UserPost();
        form.DataBasesName = account;
        form.Show();
    }

    private T Get<T>(string name)
    {
        return (T)typeof(Gy_UserPost).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private TreeNode Node(TreeView tree, string tag)
    {
        return tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => (string)n.Tag == tag);
    }

    private void Select(string tree, string tag)
    {
        TreeView view = Get<TreeView>(tree);
        view.SelectedNode = tag == null ? view.Nodes[0] : Node(view, tag);
    }

    private static string Ticked(TreeView tree)
    {
        return string.Join(",", tree.Nodes[0].Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => n.Tag));
    }

    private static string Texts(TreeView tree)
    {
        return string.Join(",", tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
    }

    private void Press(string button)
    {
        typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form.toolBarBase, new object[] { new ToolBarButtonClickEventArgs(Get<ToolBarButton>(button)) });
    }

    private string Account()
    {
        return File.ReadAllText(Path.Combine(folder, "Sample.xml"));
    }

    [Fact]
    public void OpenShowsUsersAndPostsInPostMode()
    {
        Open("Sample");
        TreeView users = Get<TreeView>("tvUser"), posts = Get<TreeView>("tvFunction");
        Assert.Equal("系统用户", users.Nodes[0].Text);
        Assert.Equal("(001)张三,(002)李四,(003)王五,(004)赵六,(005)周小明", Texts(users));
        Assert.Equal("用户岗位", posts.Nodes[0].Text);
        Assert.Equal("(01)总经理,(02)财务主管,(03)会计,(04)出纳,(05)仓库管理员", Texts(posts));
        Assert.True(posts.CheckBoxes);
        Assert.True(Get<RadioButton>("ButPost").Checked);
        Assert.Empty(messages);
    }

    [Fact]
    public void UnknownAccountShowsTheServiceMessage()
    {
        Open("Nobody");
        Assert.Equal(new[] { "账套 Nobody 不存在！" }, messages);
        Assert.Empty(Get<TreeView>("tvUser").Nodes);
    }






    [Fact]
    public void InitialsOfNames()
    {
        Assert.Equal("ZXM", CommonFunction.GetFirstLetter("周小明"));
        Assert.Equal("AZ", CommonFunction.GetFirstLetter("啊座"));
        Assert.Equal("Li2L", CommonFunction.GetFirstLetter("Li 2-李"));
    }

}
