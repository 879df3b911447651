<%@ WebHandler Language="C#" Class="Example.ProductCodingHandler" %>
