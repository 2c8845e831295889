/*
 * Shows the service agreement and privacy policy as a full-page web view built from a fixed HTML
 * string compiled into the app. All the work happens in the constructor. It passes a fixed string
 * to the base page and hooks a tap handler onto backView that pops navigation when a ServicePage
 * is on top. It then builds the HTML, wraps it in an HtmlWebViewSource, makes the WebView the page
 * content, and runs the XAML initializer last. Nothing is fetched from the network or from files,
 * so the text changes only by editing the literal below.
 */
using TelmeVia.CustomControl;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Mine
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServicePage : CustomContentPage
	{
		/// <summary>
		/// The order of steps matters here. backView is used before InitializeComponent runs, so it
		/// must already exist once the base constructor returns. A field generated from this page's
		/// own XAML would still be null at that point, and the Add call below would throw. The
		/// string given to the base constructor is a literal, so every instance gets the same one.
		/// </summary>
		public ServicePage () : base("服务协议&隐私政策")
		{
			// The recognizer does nothing until it is added to backView's GestureRecognizers
			// below. It is created first so its Tapped handler is in place before it can ever
			// fire.
			var tapBackGesture = new TapGestureRecognizer();
			// The lambda is async void, so the Tapped event returns as soon as PopAsync starts,
			// and an exception from the pop is not seen by whatever raised the event. The second
			// parameter, named async, is the event args and is never read. The name is legal
			// because async is only a contextual keyword.
			tapBackGesture.Tapped += async (sender, async) => {
				// Count is checked before Last() because Last() throws on an empty sequence. The
				// type check keeps a late or repeated tap from popping some other page. For
				// example, with the stack [Home, Mine, ServicePage], the first tap pops to [Home,
				// Mine]. A quick second tap then finds Mine on top and does nothing. The test
				// compares types, not this instance, so with two ServicePage pages stacked, a tap
				// pops whichever one is topmost.
				if(Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(ServicePage))
				{
					// PopAsync removes the top page with the default animation and is awaited.
					// Nothing follows it in the handler, so the await only decides that the
					// handler completes, or faults, after the pop has finished.
					await Navigation.PopAsync();
				}
			};
			// Without this line the handler above is never called, because taps on backView would
			// have no recognizer to raise Tapped. This constructor adds exactly one recognizer per
			// ServicePage instance, so constructing the page once attaches one handler.
			backView.GestureRecognizers.Add(tapBackGesture);

			// The WebView is built in code with default settings instead of being declared in
			// XAML. It becomes the page's sole Content below, replacing whatever Content held
			// before that assignment.
			var webView = new WebView();
			// The markup is a verbatim string, so line breaks are kept as written. Attribute
			// values use single quotes because a double quote inside a verbatim string would have
			// to be doubled. The viewport meta tag sizes the page to the device width instead of a
			// desktop-width layout. The body is one div at 80% width, centred by auto side margins
			// with 50px above and below. Section headings are bold at 18px, paragraphs are 13px,
			// and bullet items are indented 48px with a dot set in the Symbol font. There are no
			// scripts, images, links or external files, so the page renders without a connection.
			// The text is not localised and is not loaded from resources, so any wording change
			// means editing this literal.
			var html = @"<!DOCTYPE html>
<html lang='en'>

<head>
    <meta charset='UTF-8'>
    <meta name='viewport' content='width=device-width,initial-scale=1.0'>
    <title>销售加服务条款及隐私协议</title>
</head>

<body>
    <div style='width: 80%;margin:50px auto;'>
        <p style='margin-top: 7px;margin-bottom:50px;line-height: 27px;text-align: center;'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 30px'><span
                        style='font-family:微软雅黑'>销售加服务条款及隐私协议</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>约定</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.
                本合约是销售加用户（包括使用的个人和其代表的企业）与销售加运营企业星河示例企业之间的法律契约，用户注册销售加服务即代表接受本条款的约束，并自注册成功之时即成为本合约一方、受该使用条款约束。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>2.
                下文中的“销售加”指企业社会化协作与销售管理平台“销售加”或其运营企业星河示例企业。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>合法使用</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1. 销售加服务限于提供给用户用作正常和合法的业务。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.1
                用户不得利用销售加服务制作、上传、发布、传播如下法律、法规和政策禁止的内容：</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>反对宪法所确定的基本原则的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>危害国家安全，泄露国家秘密，颠覆国家政权，破坏国家统一的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>损害国家荣誉和利益的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>煽动民族仇恨、民族歧视，破坏民族团结的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>破坏国家宗教政策，宣扬邪教和封建迷信的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>散布谣言，扰乱社会秩序，破坏社会稳定的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>散布淫秽、色情、赌博、暴力、凶杀、恐怖或者教唆犯罪的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>侮辱或者诽谤他人，侵害他人合法权益的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>含有法律、法规和政策禁止的其他内容的信息；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.2 用户不得利用销售加服务进行如下行为：</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>含有任何性或性暗示或其他低俗类信息的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>发送骚扰、垃圾广告或信息的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>涉及他人隐私、个人信息或资料的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>侵害他人名誉权、肖像权、知识产权、商业秘密等合法权利的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>含有其他干扰销售加正常运营和侵犯其他用户或其他第三方合法权益内容的信息；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>利用销售加账户从事任何违法犯罪活动的；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>对销售加产品进行了任何形式的对其他第三方的再授权使用、销售或转让；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>为设计开发竞争产品对销售加产品进行任何形式的反向工程，或抄袭模仿销售加的设计；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;margin-left: 48px;line-height: 27px'>
            <span style='font-family:Symbol;color:rgb(82,82,82);font-size:13px'>·&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>其他违反法律法规规定、侵犯其他用户合法权益、干扰销售加产品正常运营或销售加公司未明示授权的行为；</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.3
                如果用户使用销售加产品从事上述1.1条及1.2条的行为，销售加有权随时停止服务、并要求用户赔偿由此造成的损失。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>2.
                销售加使用用户所拥有的电子邮件地址、手机号码、用户名等作为用户权证的唯一识别信息。当免费试用期过后，未付费用户将不再享有销售加的服务，销售加有权随时删除该用户的所有用户数据。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>数据和程序归属权</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.
                用户在销售加平台创建的独创性数据归属用户所有，用户有权对其所创建的数据进行任何形式的处置，包括从平台中复制、导出和删除。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>2.
                销售加的应用程序、源代码、LOGO、界面设计、应用程序编程接口（API）所关联的所有知识产权均归属星河示例企业。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>3.
                依照明确的服务约定，销售加在用户未继续付费且未继续使用达到3个月后，销售加有权将用户数据从平台上删除，而无需向用户承担任何赔偿责任。该数据包括但不限于用户账户信息、用户使用过程中创建的独创性使用数据。删除的数据将无法从平台上导出或恢复。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>用户隐私权</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.
                销售加应当从组织结构和技术角度尽最大努力保护用户数据安全，只根据用户在网站上或APP移动端的行为指示来分发用户的信息。未经用户同意，销售加不会将用户产生的具体数据提供任何无关第三方，但法律法规另有规定的除外。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>2.
                销售加保留使用汇总统计性信息的权利，这些信息应当是匿名，且不是针对特定用户的。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>3.</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>&nbsp;</span><span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>用户如果需要销售加全面删除其在销售加上创建的用户数据，需要书面向销售加提出申请，并在申请书中加盖公司公章。</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>服务连续性</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.
                销售加将尽最大努力保障软件平台的连续可靠运行。对于付费用户，销售加承诺98%以上的正常在线率，对于未付费用户，销售加不提供任何保证或承担任何形式的赔偿责任。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>2.
                销售加将尽最大努力保障用户数据的安全备份。对于付费用户，销售加承诺在有任何用户数据因服务器存储设备损坏时以最快的速度从最近的备份中恢复数据，但无法承诺100%的数据恢复，对因数据丢失带来的其他连带或间接损失不承担任何责任；对于未付费用户，销售加不提供恢复服务。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>3.
                在发生需要从备份文件中恢复数据的情形时，销售加通常需要4至48小时完成，在此时间范围内的数据恢复视作服务是连续的。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>4.
                因重大自然灾害、战争等其他不可抗力导致的销售加服务中断和长时间终止，销售加不承担赔偿责任。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>条款修订</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span
                style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>1.销售加有权随时对本合约的条款进行修订，并在修订生效日前一个工作日更新在销售加网站。若用户继续使用销售加服务，则意味着同意并自愿遵守修改后的使用条款。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'>2.修订的条款始终在销售加官方网站公示。</span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>其他</span></span></strong>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>本合约条款无论因何种原因部分无效或不可执行，其余条款仍有效，对双方具有约束力。本合约的成立、生效、履行、解释及纠纷解决，都适用于中华人民共和国的法律。本合约的签订地为北京。</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <span style='font-family:微软雅黑;color:rgb(82,82,82);font-size:13px'><span
                    style='font-family:微软雅黑'>如果就本协议的解释或执行发生争议，双方应首先力争通过友好协商解决该争议。如果在一方向其他方送达要求开始协商的书面通知后六十天内未能通过协商解决争议，那么任何一方均可将争议提交至上海仲裁委员会，按照其届时有效的规则进行仲裁。仲裁裁决是终局的，对各方均有约束力，不可上诉。仲裁费用由败诉方承担，除非仲裁裁决另有规定。当任何争议发生时以及在对任何争议进行仲裁时，除争议事项外，各方应继续行使各自在本协议项下的其他权利，履行各自在本协议项下的其他义务。</span></span>
        </p>
        <p style='margin-top: 7px;margin-bottom: 7px;line-height: 27px'>
            <strong><span style='font-family: 微软雅黑;color: rgb(82, 82, 82);font-size: 18px'><span
                        style='font-family:微软雅黑'>星河示例企业保留本服务条款的解释权。</span></span></strong>
        </p>
        <p style='line-height:27px'>
            <span style='font-family:等线;font-size:14px'>&nbsp;</span>
        </p>
        <p>
            <br />
        </p>
    </div>
</body>

</html>";
			// HtmlWebViewSource hands the string straight to the WebView to render. No BaseUrl is
			// set, so a relative link, image or stylesheet added to the markup would have nothing
			// to resolve against. The current markup refers to fonts only by family name and needs
			// no base. After this, the WebView is assigned as the page Content, which is why it is
			// the only thing the page shows below any chrome the base class supplies.
			webView.Source =  new HtmlWebViewSource { Html = html };
			Content = webView;
			
			// InitializeComponent runs after Content has already been set to the WebView. Anything
			// the page's XAML assigns is applied on top of the lines above, so a Content set in
			// XAML would replace the WebView. XamlCompilation(Compile) on the class means that
			// markup is compiled at build time, so mistakes in it surface when building rather
			// than when the page opens.
			InitializeComponent();
		}
	}
}
