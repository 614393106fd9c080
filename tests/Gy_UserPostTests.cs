/*
 * Runs a shown Gy_UserPost window against the stub web service, each test on its own copy of
 * Sample.xml in a temp folder that Dispose deletes. Controls are fetched from non-public fields by
 * name, nodes are chosen by setting SelectedNode, and toolbar clicks are raised through the
 * protected ToolBar.OnButtonClick. Dialog texts collected by the closer timer land in messages.
 */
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
    /// <summary>
    /// A random folder per test instance keeps tests from sharing or overwriting one account file.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly List<string> messages = new List<string>();
    private readonly Timer closer = new Timer { Interval = 50 };
    private Gy_UserPost form;

    public Gy_UserPostTests()
    {
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.xml"), Path.Combine(folder, "Sample.xml"));
        StaticVariable.MessageBoxTitle = "系统提示";
        // The service is rooted at the temp folder, so saves write the copy and not the file
        // beside the tests.
        StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(folder);
        // Message boxes are modal: the timer ticks inside their loop, notes their text and closes them.
        closer.Tick += delegate
        {
            // ToList copies the matches first, because closing a box removes it from
            // Application.OpenForms during the loop.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "系统提示").ToList())
            {
                // If the box's type has no non-public field named msgbox_text, GetField gives null
                // and the tick throws.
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
        // A wrong field name makes GetField return null, which fails here with
        // NullReferenceException; a wrong T gives InvalidCastException.
        return (T)typeof(Gy_UserPost).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private TreeNode Node(TreeView tree, string tag)
    {
        // Searches only the children of the first root; Single throws unless exactly one node has
        // the tag.
        return tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => (string)n.Tag == tag);
    }

    private void Select(string tree, string tag)
    {
        TreeView view = Get<TreeView>(tree);
        // A null tag selects the root itself, which leaves no user or post chosen.
        view.SelectedNode = tag == null ? view.Nodes[0] : Node(view, tag);
    }

    private static string Ticked(TreeView tree)
    {
        // Joins the tags of ticked children in node order, such as 02,03; the root's own tick is
        // left out.
        return string.Join(",", tree.Nodes[0].Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => n.Tag));
    }

    private static string Texts(TreeView tree)
    {
        return string.Join(",", tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
    }

    private void Press(string button)
    {
        // OnButtonClick raises ButtonClick with the given button as a real click would, so no
        // mouse input is needed.
        typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form.toolBarBase, new object[] { new ToolBarButtonClickEventArgs(Get<ToolBarButton>(button)) });
    }

    private string Account()
    {
        // Read as raw text so that a refused save can be proved by an unchanged file.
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
        // A failed load leaves the user tree with no nodes at all, not even a root.
        Assert.Empty(Get<TreeView>("tvUser").Nodes);
    }

    [Fact]
    public void PostModeSelectingAUserTicksItsPosts()
    {
        Open("Sample");
        Select("tvUser", "002");
        // In the Sample data user 002 holds posts 02 and 03; selecting 001 next must clear those
        // ticks.
        Assert.Equal("02,03", Ticked(Get<TreeView>("tvFunction")));
        Select("tvUser", "001");
        Assert.Equal("01", Ticked(Get<TreeView>("tvFunction")));
    }

    [Fact]
    public void PostModeSaveStoresTheTickedPostsOfTheUser()
    {
        Open("Sample");
        TreeView posts = Get<TreeView>("tvFunction");
        Select("tvUser", "002");
        // Ticking the root is taken to tick every post, so after clearing 01 and 02 the user keeps
        // 03, 04 and 05.
        posts.Nodes[0].Checked = true;
        Node(posts, "01").Checked = false;
        Node(posts, "02").Checked = false;
        Press("SaveButton");
        Assert.Equal(new[] { "保存成功！" }, messages);
        // Reselecting each user reads the ticks back; 001 keeps only 01, so the save changed only
        // user 002.
        Select("tvUser", "001");
        Assert.Equal("01", Ticked(posts));
        Select("tvUser", "002");
        Assert.Equal("03,04,05", Ticked(posts));

        string stored = Account();
        // With the root selected no user is chosen, so the save is refused and the file must match
        // the earlier text.
        Select("tvUser", null);
        Node(posts, "01").Checked = true;
        Press("SaveButton");
        Assert.Equal("请先选择拥有此岗位的用户！", messages.Last());
        Assert.Equal(stored, Account());
    }

    [Fact]
    public void UserModeSelectingAPostTicksItsUsers()
    {
        Open("Sample");
        Get<RadioButton>("ButUser").PerformClick();
        TreeView users = Get<TreeView>("tvUser");
        Assert.True(users.CheckBoxes);
        Assert.False(Get<TreeView>("tvFunction").CheckBoxes);
        Select("tvFunction", "03");
        Assert.Equal("002,003", Ticked(users));
        Select("tvFunction", "01");
        Assert.Equal("001", Ticked(users));
    }

    [Fact]
    public void UserModeSaveStoresTheTickedUsersOfThePost()
    {
        Open("Sample");
        Get<RadioButton>("ButUser").PerformClick();
        TreeView users = Get<TreeView>("tvUser");
        Select("tvFunction", "03");
        Node(users, "001").Checked = true;
        Node(users, "002").Checked = false;
        Press("SaveButton");
        Assert.Equal(new[] { "保存成功！" }, messages);
        Select("tvFunction", "01");
        Assert.Equal("001", Ticked(users));
        Select("tvFunction", "03");
        Assert.Equal("001,003", Ticked(users));

        string stored = Account();
        Select("tvFunction", null);
        Node(users, "002").Checked = true;
        Press("SaveButton");
        Assert.Equal("请先选择拥有此用户的岗位！", messages.Last());
        Assert.Equal(stored, Account());

        // The filter keeps unsaved ticks, and a save keeps the post for the users that it hides.
        TextBox filter = Get<TextBox>("txtUser");
        Select("tvFunction", "04");
        Node(users, "005").Checked = true;
        // Post 04 starts with user 004; the unsaved tick on 005 must survive filtering.
        filter.Text = "z";
        Assert.Equal("004,005", Ticked(users));
        filter.Text = "zs";
        Node(users, "001").Checked = true;
        // Only 001 is visible at this save, yet 004 and 005 stay ticked afterwards and after
        // reselecting post 04, so hidden users are stored too.
        Press("SaveButton");
        filter.Text = "";
        Assert.Equal("001,004,005", Ticked(users));
        Select("tvFunction", "01");
        Select("tvFunction", "04");
        Assert.Equal("001,004,005", Ticked(users));
    }

    [Fact]
    public void FilterKeepsUsersMatchingCodeOrInitials()
    {
        Open("Sample");
        TreeView users = Get<TreeView>("tvUser");
        TextBox filter = Get<TextBox>("txtUser");
        filter.Text = "z";
        // Lower-case z matches the upper-case initials ZS, ZL and ZXM, so the match ignores case.
        Assert.Equal("(001)张三,(004)赵六,(005)周小明", Texts(users));
        filter.Text = "zs";
        Assert.Equal("(001)张三", Texts(users));
        // A single remaining user is selected, which ticks its posts.
        Assert.Equal("001", users.SelectedNode.Tag);
        Assert.Equal("01", Ticked(Get<TreeView>("tvFunction")));
        filter.Text = "002";
        Assert.Equal("(002)李四", Texts(users));
        Assert.Equal("02,03", Ticked(Get<TreeView>("tvFunction")));
        // A filter that matches nobody leaves the previous list shown.
        filter.Text = "qq";
        Assert.Equal("(002)李四", Texts(users));
    }

    [Fact]
    public void InitialsOfNames()
    {
        // 澳 and 芭 stand on either side of the first boundary of the table, 座 at its end.
        Assert.Equal("ABZ", CommonFunction.GetFirstLetter("澳芭座"));
        // Space and hyphen are dropped, ASCII keeps its case, and 李 gives L.
        Assert.Equal("Li2L", CommonFunction.GetFirstLetter("Li 2-李"));
    }

    [Fact]
    public void ExitClosesTheWindow()
    {
        Open("Sample");
        Press("ExitButton");
        Assert.True(form.IsDisposed);
    }
}
